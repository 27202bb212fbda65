// Stand-in for the media processor (the COM wrapper MEDIAPROCESSORWRAPPERLib and the managed MediaProcessorWrapper),
// the renderer (DynamicRendering), the BinHex reader (BINHEXTRACTLib) and the plugin manager. They read and render image
// files on this machine with System.Drawing (Mono: libgdiplus); what it can not read is reported as a failure.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Welbeza.Services.MediaProcessor.ManagedMediaProcessorWrapper
{
    /// <summary>Reads a file's picture attributes: Height, Width, Depth (bits per pixel) and DPI; ReturnValue 0 means it could.</summary>
    public class MediaProcessorWrapper
    {
        public string GeneratorName;
        public string MediaProcessorFolderPath;
        public int ThreadTimeout;
        public int ReturnValue = -1;
        public int Height;
        public int Width;
        public int Depth;
        public int DPI;
        private string str_Path;

        public MediaProcessorWrapper()
        {
        }

        public MediaProcessorWrapper(ulong SessionID, ulong UserID, string TenantName, string Language)
        {
        }

        public void SetFileAttributes(string FilePath, string TargetPath, string TargetFormat, string ActionList, string Extension,
            int TargetHeight, int TargetWidth, int TargetDPI, int TargetDepth, int Flags, string Options, string ExtraInformation)
        {
            SetFileAttributes(FilePath, TargetPath, TargetFormat, ActionList, Extension, TargetHeight, TargetWidth, TargetDPI, TargetDepth, Flags, Options);
        }

        public void SetFileAttributes(string FilePath, string TargetPath, string TargetFormat, string ActionList, string Extension,
            int TargetHeight, int TargetWidth, int TargetDPI, int TargetDepth, int Flags, string Options)
        {
            str_Path = FilePath;
        }

        public void GetInfo()
        {
            try
            {
                using (Image obj_Image = Image.FromFile(str_Path.Replace('\\', Path.DirectorySeparatorChar)))
                {
                    Height = obj_Image.Height;
                    Width = obj_Image.Width;
                    Depth = Image.GetPixelFormatSize(obj_Image.PixelFormat);
                    DPI = (int)Math.Round(obj_Image.HorizontalResolution);
                }
                ReturnValue = 0;
            }
            catch (Exception)
            {
                ReturnValue = 1;
            }
        }
    }

    /// <summary>Renders a picture file to another size, resolution and format.</summary>
    public class DynamicRendering
    {
        public string ActionListInformation;
        public string ProcessingConditions;

        public DynamicRendering(ulong UserID, ulong SessionID, string Language, string TenantName, bool UsingMediaServer)
        {
        }

        /// <summary>Writes the source picture to the target path in the format, fitted in Height x Width (0: keep) at the DPI; null or error XML.</summary>
        public string Render(string SourcePath, string TargetPath, string TargetFormat, int TargetHeight, int TargetWidth, int TargetDPI)
        {
            try
            {
                using (Image obj_Source = Image.FromFile(SourcePath.Replace('\\', Path.DirectorySeparatorChar)))
                {
                    int int_Width = TargetWidth > 0 ? TargetWidth : obj_Source.Width;
                    int int_Height = TargetHeight > 0 ? TargetHeight : obj_Source.Height;
                    using (Bitmap obj_Target = new Bitmap(int_Width, int_Height))
                    {
                        if (TargetDPI > 0) obj_Target.SetResolution(TargetDPI, TargetDPI);
                        using (Graphics obj_Graphics = Graphics.FromImage(obj_Target))
                        {
                            obj_Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            obj_Graphics.DrawImage(obj_Source, 0, 0, int_Width, int_Height);
                        }
                        string str_Target = TargetPath.Replace('\\', Path.DirectorySeparatorChar);
                        Directory.CreateDirectory(Path.GetDirectoryName(str_Target));
                        obj_Target.Save(str_Target, Format(TargetFormat));
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                ALEngineError obj_Error = new ALEngineError();
                obj_Error.AppendError("DYNAMICRENDERING_RENDERFAILED", GetType().ToString(), "Render", ex);
                return obj_Error.ErrorCollectionXML;
            }
        }

        private static ImageFormat Format(string str_Format)
        {
            switch ((str_Format ?? string.Empty).Trim('.').ToUpper())
            {
                case "PNG": return ImageFormat.Png;
                case "GIF": return ImageFormat.Gif;
                case "BMP": return ImageFormat.Bmp;
                case "TIF":
                case "TIFF": return ImageFormat.Tiff;
                default: return ImageFormat.Jpeg;
            }
        }
    }
}

namespace MEDIAPROCESSORWRAPPERLib
{
    /// <summary>The COM media processor: the same reading of picture attributes as the managed wrapper.</summary>
    public class InvokeMediaProcessorClass : Welbeza.Services.MediaProcessor.ManagedMediaProcessorWrapper.MediaProcessorWrapper
    {
    }
}

namespace BINHEXTRACTLib
{
    /// <summary>Reads whether a file is BinHex 4.0 and, where it is, the Mac file type and creator from its header.</summary>
    public class BinHeXtractWrapperClass
    {
        private const string MARKER = "(This file must be converted with BinHex";
        private const string ALPHABET = "!\"#$%&'()*+,-012345689@ABCDEFGHIJKLMNPQRSTUVXYZ[`abcdefhijklmpqr";
        public object IsBinHex = false;
        public string Type = string.Empty;
        public string Creator = string.Empty;

        public void GetMacTypeAndCreator(string FilePath)
        {
            IsBinHex = false;
            Type = string.Empty;
            Creator = string.Empty;
            string str_Text = File.ReadAllText(FilePath.Replace('\\', Path.DirectorySeparatorChar), Encoding.ASCII);
            int int_Marker = str_Text.IndexOf(MARKER, StringComparison.Ordinal);
            if (int_Marker < 0) return;
            int int_Start = str_Text.IndexOf(':', int_Marker + MARKER.Length);
            if (int_Start < 0) return;
            // 6-bit decoding of the text after ':', then the run-length expansion (0x90), up to the header's type and creator.
            MemoryStream obj_Bytes = new MemoryStream();
            int int_Bits = 0, int_Count = 0, int_Last = -1;
            bool bln_Run = false;
            for (int int_Index = int_Start + 1; int_Index < str_Text.Length && obj_Bytes.Length < 300; int_Index++)
            {
                char chr_Char = str_Text[int_Index];
                if (chr_Char == ':') break;
                int int_Value = ALPHABET.IndexOf(chr_Char);
                if (int_Value < 0) continue;
                int_Bits = (int_Bits << 6) | int_Value;
                int_Count += 6;
                if (int_Count < 8) continue;
                int_Count -= 8;
                int int_Byte = (int_Bits >> int_Count) & 0xFF;
                if (bln_Run)
                {
                    bln_Run = false;
                    if (int_Byte == 0) { obj_Bytes.WriteByte(0x90); int_Last = 0x90; }
                    else for (int int_Repeat = 1; int_Repeat < int_Byte; int_Repeat++) obj_Bytes.WriteByte((byte)int_Last);
                }
                else if (int_Byte == 0x90) bln_Run = true;
                else { obj_Bytes.WriteByte((byte)int_Byte); int_Last = int_Byte; }
            }
            byte[] arr_Header = obj_Bytes.ToArray();
            if (arr_Header.Length < 1 || arr_Header.Length < arr_Header[0] + 10) return;
            int int_TypeAt = arr_Header[0] + 2;
            Type = Encoding.ASCII.GetString(arr_Header, int_TypeAt, 4);
            Creator = Encoding.ASCII.GetString(arr_Header, int_TypeAt + 4, 4);
            IsBinHex = true;
        }
    }
}

namespace Welbeza.Services.Plugins.PluginManger
{
    /// <summary>The plugin manager of a user's session; the DAM engine only creates it.</summary>
    public class MangerPlugns
    {
        public MangerPlugns(ulong UserID, ulong SessionID, string Language, string TenantName, bool MediaServerActivated)
        {
        }
    }
}
