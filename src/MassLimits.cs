/*
 * Turns the stored low and high tolerance limits into absolute mass widths at a given mass,
 * according to the unit chosen at construction.
 */
namespace Brimerel.Xcalibur.External.DataProcess
{
    using BrimerelFisher.CommonCore.Data;
    
    class MassLimits
    {
        public double Low { private get; set; }

        public double High { private get; set; }

        public ToleranceUnits ToleranceUnits { private get; set; }

        public MassLimits(double low, double high, ToleranceUnits toleranceUnits)
        {
            Low = low;
            High = high;
            ToleranceUnits = toleranceUnits;
        }

        public double GetLowToleranceAtMass(double mass)
        {
            return GetToleranceAtMass(mass, Low);
        }

        public double GetHighToleranceAtMass(double mass)
        {
            return GetToleranceAtMass(mass, High);
        }

        /// <summary>
        /// mmu divides by 1000, so 5 mmu gives 0.005. ppm scales with the mass, so 10 ppm at mass
        /// 500 gives 0.005. Any other unit returns the limit unchanged.
        /// </summary>
        private double GetToleranceAtMass(double mass, double limit)
        {
            switch (ToleranceUnits)
            {
                case ToleranceUnits.mmu:
                    return limit / 1000;
                case ToleranceUnits.ppm:
                    return mass * (limit / 1e6);
                default:
                    return limit;
            }
        }
    }
}
