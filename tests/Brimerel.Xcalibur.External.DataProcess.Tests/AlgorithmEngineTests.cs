using Xunit;

namespace Brimerel.Xcalibur.External.DataProcess.Tests
{
    public class AlgorithmEngineTests
    {
        private static int Run(params string[] args) => new AlgorithmEngine(new ListLogger()).LoadAndRun(args);

        [Fact]
        public void RefusesBadArguments()
        {
            // Too few arguments, and a count between the two forms.
            Assert.Equal(-1, Run("a", "b", "c"));
            Assert.Equal(-1, Run(new string[11]));
            // A malformed boolean or number is refused before the run starts.
            Assert.Equal(-1, Run("x.raw", "out.xml", "in.xml", "/tmp", "1", "ByInclusion", "30", "yes", "Calcium", "Calcium"));
            Assert.Equal(-1, Run("x.raw", "out.xml", "ten", "/tmp", "1", "", "1", "", "false", "Calcium", "Calcium", "30", "{}"));
        }
    }
}
