namespace Welbeza.Solutions.Pages
{
    /// <summary>The Ajax state of a page, handed by the list to its file uploads.</summary>
    public class AjaxData
    {
    }
}
