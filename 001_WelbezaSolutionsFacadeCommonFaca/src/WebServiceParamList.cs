namespace Welbeza.ALWebServiceInterface
{
    /// <summary>One parameter of a web-service call, bound to a field of a form.</summary>
    public class WebServiceParamList
    {
        /// <summary>The Name of the form field the parameter fills.</summary>
        public string ParameterFormFieldName { get; set; }
        /// <summary>The parameter's value.</summary>
        public string ParameterValue { get; set; }
    }
}
