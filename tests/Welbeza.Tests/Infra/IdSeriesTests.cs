/*
 * Drives ID numbering through InfraInstall.Iec, which takes an operation name and its arguments
 * and returns output XML, read through InfraInstall.Value. CreateSeries registers the Invoice
 * series and returns its key, which the key-based tests pass to GetNextIDInSeriesByID and
 * DeleteObjectIDSeries. Each test opens its own install, so the counters are expected to start
 * fresh.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Welbeza.Tests.Infra
{
    /// <summary>ID numbering of part 008: the Default NEXTID and the named object-ID series.</summary>
    public class IdSeriesTests
    {
        /// <summary>
        /// The Invoice series: prefix INV, delimiter "-", start 1, step 1, next 1, maximum 2, reset
        /// rule ZERO. Successive draws give INV-1, INV-2, then INV-0.
        /// </summary>
        private const string SERIES = "<NEXTIDCOLLECTION><NEXTID><OBJECTIDSERIESNAME>Invoice</OBJECTIDSERIESNAME><PREFIX>INV</PREFIX><DELIMITER>-</DELIMITER>"
            + "<INITIALVALUE>1</INITIALVALUE><INCREAMENTBY>1</INCREAMENTBY><NEXTID>1</NEXTID><MAXVALUE>2</MAXVALUE><RESETRULE>ZERO</RESETRULE></NEXTID></NEXTIDCOLLECTION>";

        /// <summary>
        /// A RETURN value of "(null)" means success; the new key is taken from the raw output with
        /// a regex, giving "" when no NEXTIDPK element is present.
        /// </summary>
        private static string CreateSeries(InfraInstall obj_Install)
        {
            string str_Out = obj_Install.Iec("SetObjectIDSeries", SERIES);
            Assert.Equal("(null)", InfraInstall.Value(str_Out, "RETURN"));
            return Regex.Match(str_Out, "<NEXTIDPK>(\\d+)</NEXTIDPK>").Groups[1].Value;
        }

        [Fact]
        public void GetNextIDCountsOnAcrossRuns()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // Series "0" here is the Default counter; two draws on the same install give 1 and
                // then 2.
                Assert.Equal("1", InfraInstall.Value(obj_Install.Iec("GetNextID", "0"), "NextID"));
                Assert.Equal("2", InfraInstall.Value(obj_Install.Iec("GetNextID", "0"), "NextID"));
            }
        }

        [Fact]
        public void SetObjectIDSeriesRefusesADuplicateName()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                CreateSeries(obj_Install);
                Assert.Contains("ERR_DuplicateObjectIDSeries", obj_Install.Iec("SetObjectIDSeries", SERIES));
            }
        }

        [Fact]
        public void SetObjectIDSeriesReadsEachEntryOnItsOwn()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // The Invoice entry is resent with its key alongside a new Order entry. Order has
                // no delimiter, so its first number is ORD1 with the prefix and number joined
                // directly. A later batch that pairs the valid Invoice entry with one that has no
                // name is refused with ERR_NoObjectIDSeriesName.
                string str_Invoice = "<NEXTID><NEXTIDPK>" + CreateSeries(obj_Install) + "</NEXTIDPK><OBJECTIDSERIESNAME>Invoice</OBJECTIDSERIESNAME><PREFIX>INV</PREFIX></NEXTID>";
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Iec("SetObjectIDSeries", "<NEXTIDCOLLECTION>" + str_Invoice
                    + "<NEXTID><OBJECTIDSERIESNAME>Order</OBJECTIDSERIESNAME><PREFIX>ORD</PREFIX><INITIALVALUE>1</INITIALVALUE><INCREAMENTBY>1</INCREAMENTBY><NEXTID>1</NEXTID></NEXTID></NEXTIDCOLLECTION>"), "RETURN"));
                Assert.Equal("ORD1", InfraInstall.Value(obj_Install.Iec("GetNextIDInSeries", "Order", ""), "ObjectIDSeriesNumber"));
                Assert.Contains("ERR_NoObjectIDSeriesName", obj_Install.Iec("SetObjectIDSeries", "<NEXTIDCOLLECTION>" + str_Invoice + "<NEXTID><PREFIX>X</PREFIX></NEXTID></NEXTIDCOLLECTION>"));
            }
        }

        [Fact]
        public void GetNextIDInSeriesWrapsToZeroPastTheMaximum()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                CreateSeries(obj_Install);
                // Trace: NEXTID 1 gives INV-1 and 2 gives INV-2; the next value, 3, would exceed
                // MAXVALUE 2, so the ZERO rule resets it and the third draw is INV-0.
                Assert.Equal("INV-1", InfraInstall.Value(obj_Install.Iec("GetNextIDInSeries", "Invoice", ""), "ObjectIDSeriesNumber"));
                Assert.Equal("INV-2", InfraInstall.Value(obj_Install.Iec("GetNextIDInSeries", "Invoice", ""), "ObjectIDSeriesNumber"));
                Assert.Equal("INV-0", InfraInstall.Value(obj_Install.Iec("GetNextIDInSeries", "Invoice", ""), "ObjectIDSeriesNumber"));
            }
        }

        [Fact]
        public void GetNextIDInSeriesByIDFindsTheSeriesByItsKey()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Pk = CreateSeries(obj_Install);
                Assert.Equal("INV-1", InfraInstall.Value(obj_Install.Iec("GetNextIDInSeriesByID", str_Pk), "ObjectIDSeriesNumber"));
            }
        }

        [Fact]
        public void DeleteObjectIDSeriesRemovesTheSeries()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Pk = CreateSeries(obj_Install);
                // Once deleted by key, a lookup of the series by its name Invoice reports
                // SERIESNAMENOTFOUND.
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Iec("DeleteObjectIDSeries", str_Pk), "RETURN"));
                Assert.Contains("SERIESNAMENOTFOUND", obj_Install.Iec("GetNextIDInSeries", "Invoice", ""));
            }
        }
    }
}
