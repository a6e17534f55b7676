// Stand-in for I2 Localization (I2.Loc.ILocalizationParamsManager): a provider of {[NAME]} parameter values.
namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        /// <summary>Value for the parameter, or null when this provider does not hold it.</summary>
        string GetParameterValue(string Param);
    }
}
