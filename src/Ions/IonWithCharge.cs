/*
 * Holds an ion string paired with an integer charge, both fixed at construction; the one-argument
 * constructor leaves the charge at zero.
 */
namespace Brimerel.Xcalibur.External.DataProcess.Ions
{
    internal class IonWithCharge : IIonWithCharge
    {
        public IonWithCharge(string ion)
        {
            Ion = ion;
            Charge = 0;
        }
        public IonWithCharge(string ion, int charge)
        {
            Ion = ion;
            Charge = charge;
        }
        public string Ion { get; }
        public int Charge { get; }
    }
}
