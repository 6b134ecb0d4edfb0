/*
 * Pairs an ion text with an integer charge, both read-only.
 */
namespace Brimerel.Xcalibur.External.DataProcess.Ions
{
    internal interface IIonWithCharge
    {
        string Ion { get; }
        int Charge { get; }
    }
}
