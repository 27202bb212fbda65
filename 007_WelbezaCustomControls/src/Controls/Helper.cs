namespace Welbeza.CustomControls
{
    /// <summary>Paths of the images a list shows.</summary>
    public class Helper
    {
        /// <summary>
        /// The URL of an image named in a cell: a value that is already a URL or an absolute path is
        /// kept; a bare file name is looked up in the theme's images folder.
        /// </summary>
        public static string GetImagePath(string str_Value, string str_TenantName, string str_ThemeName)
        {
            if (string.IsNullOrEmpty(str_Value) || str_Value.StartsWith("/") || str_Value.Contains("://"))
                return str_Value;
            return "/" + str_TenantName + "/App_Themes/" + str_ThemeName + "/images/" + str_Value;
        }
    }
}
