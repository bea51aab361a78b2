namespace ElnoRen.UnitsOfMeasure.Validator
{
    /// <summary>
    /// State kept between validations, such as the unit parser and the caches of assemblies; only
    /// UnitValidation.CreateNewContext makes one.
    /// </summary>
    public interface IValidationContext
    {
    }
}
