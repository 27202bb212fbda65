/*
 * Checks two helpers of the MOM diagnostic common functions. One is WriteLog, which creates the
 * log file on the first call and appends on later ones. The other is ConvertToUserFriendlySize,
 * which chooses its unit after rounding.
 */
using System;
using System.IO;
using MOMDiagnosticCommonFunctions;
using Xunit;

namespace Welbeza.Tests
{
    public class MOMDiagnosticCommonFunctionsTests
    {
        [Fact]
        public void WriteLog_CreatesThenAppendsEntriesEachFollowedByABlankLine()
        {
            string str_File = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(LogType.Information, "first", str_File);
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(LogType.Error, "second", str_File);
                string[] arr_Lines = File.ReadAllLines(str_File);
                // Two entries give four lines: each entry line ends with the log type and message,
                // separated by four spaces, and is followed by an empty line.
                Assert.Equal(4, arr_Lines.Length);
                Assert.EndsWith("    Information    first", arr_Lines[0]);
                Assert.Equal("", arr_Lines[1]);
                Assert.EndsWith("    Error    second", arr_Lines[2]);
                Assert.Equal("", arr_Lines[3]);
            }
            finally
            {
                File.Delete(str_File);
            }
        }

        [Theory]
        [InlineData(1536d, "1.5 KB")]
        [InlineData(1048575d, "1 MB")]
        [InlineData(512d, "512 B")]
        public void ConvertToUserFriendlySize_PicksTheUnitAfterRounding(double dbl_Value, string str_Expected)
        {
            Assert.Equal(str_Expected, MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.ConvertToUserFriendlySize(dbl_Value));
        }
    }
}
