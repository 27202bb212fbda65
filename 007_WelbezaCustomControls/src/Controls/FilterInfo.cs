namespace Welbeza.CustomControls
{
    /// <summary>One filter value of a Form's filter list and the primary key of the record it stands for.</summary>
    public class FilterInfo
    {
        /// <summary>The filter's value.</summary>
        public string FilterValue { get; set; }
        /// <summary>The primary key of the record the value stands for; empty for a new record.</summary>
        public string PrimaryKey { get; set; }
    }
}
