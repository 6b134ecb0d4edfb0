/*
 * Ion is a plain settable record of one ion's id, m/z, retention times RT, RTleft and RTright,
 * intensity, charge and background flag.
 */
namespace Brimerel.Xcalibur.External.DataProcess.MassListWriter
{
    public class Ion
    {
        public int Id { get; set; }
        public double MZ { get; set; }
        public double RT { get; set; }
        public double RTright { get; set; }
        public double RTleft { get; set; }
        public double Intensity { get; set; }
        public int Charge { get; set; }
        public bool BackgroundIon { get; set; }
    }
}
