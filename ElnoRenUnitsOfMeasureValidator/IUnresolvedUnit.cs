namespace ElnoRen.UnitsOfMeasure.Validator
{
    /// <summary>
    /// A unit as read from a declaration: a StaticUnit, or a DynamicUnit still to be resolved per use.
    /// </summary>
    interface IUnresolvedUnit
    {
    }
}
