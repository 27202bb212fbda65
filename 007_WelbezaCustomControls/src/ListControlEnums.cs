namespace Welbeza.CustomControls
{
    /// <summary>
    /// This enum lists data types supported by list control. These are exposed as string while creating XML document input that is
    /// passed to the List control.
    /// </summary>
    public enum DataTypes
    {      
        /// <summary>
        /// String names of these members appear in the list's XML input, so renaming a member
        /// changes what input is accepted.
        /// </summary>
        None,
        String,
        Integer,
        Float,
        Currency,
        DateTime
    }

    /// <summary>
    /// This enum lists validation type supported by list control. These are exposed as string while creating XML document input that 
    /// is passed to the List control.
    /// </summary>
    public enum ValidationTypes
    {
        /// <summary>
        /// Member names are matched against text in the XML input, so they must stay in step with
        /// that input.
        /// </summary>
        None,
        Maxlength,
        Range
    }
}
