using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrareVia;
using Xunit;

namespace Tests
{
    public class BrowseTests
    {
        [Fact]
        public void OpeningProtectedMemoryFillsContentsAndRanges()
        {
            using (var window = Window.Opened(0))
            {
                Assert.Equal("2", window.Get<TextBox>("tbInfoTotalReports").Text);
                Assert.Equal("0001", window.Get<TextBox>("tbInfoFromNumber").Text);
                Assert.Equal("0002", window.Get<TextBox>("tbInfolToNumber").Text);
                Assert.Equal("02-11-2026", window.Get<TextBox>("tbInfoDateFrom").Text);
                Assert.Equal("04-11-2026", window.Get<TextBox>("tbInfoDateTo").Text);
                Assert.Equal(new[] { "0001", "0002", "0003" }, window.Get<ComboBox>("cbReportTo").Items.Cast<string>());
                Assert.Equal(new[] { "2026.11" }, window.Get<ComboBox>("cbMonth").Items.Cast<string>());
            }
        }

        [Fact]
        public void OpeningFiscalMemoryShowsItsSummary()
        {
            using (var window = Window.Opened(1))
            {
                Assert.Equal("0002", window.Get<TextBox>("tbInfolToNumber").Text);
                Assert.Contains("Dane z kasy o numerze unikatowym: ABC1234567890", window.Info);
                Assert.Contains("NIP użytkownika kasy: 5250001009", window.Info);
            }
        }

        [Fact]
        public void EachSearchTypeListsItsDocuments()
        {
            using (var window = Window.Opened(0))
            {
                Assert.Equal(4, window.Search("Paragony").Length);
                Assert.Equal(new[] { "02-11-2026 10:30 0000002/0001" }, window.Search("Paragony anulowane"));
                Assert.Single(window.Search("Wydruki niefiskalne"));
                Assert.Equal(new[] { "02-11-2026 21:00 0001", "03-11-2026 21:00 0002" }, window.Search("Raporty Dobowe"));
                Assert.Equal(3, window.Search("Zdarzenia").Length);
                window.Check("cbEventSelect");
                var types = window.Get<PresentationControls.CheckBoxComboBox>("cbEventType");
                types.CheckBoxItems[types.Items.IndexOf("Zanik zasilania") + 1].Checked = true;
                window.Pump(() => true);
                Assert.Equal(new[] { "02-11-2026 14:00 0000005" }, window.Results);
                Assert.Equal(17, window.Search("Wszystkie").Length);
                window.Search("Wydruk o numerze");
                window.Get<TextBox>("tbSearch").Text = "8";
                window.Pump(() => true);
                Assert.Equal(new[] { "03-11-2026 09:00 0000008/0002" }, window.Results);
                Assert.Equal(new[] { "02-11-2026 12:00 0000003/0001" }, window.Search("Paragony z NIP NABYWCY"));
            }
        }

        [Fact]
        public void FiltersNarrowTheReceipts()
        {
            using (var window = Window.Opened(0))
            {
                window.Search("Paragony");
                window.Get<TextBox>("tbSearch").Text = "bul";
                window.Pump(() => true);
                Assert.Equal(2, window.Results.Length);
                window.Check("cbFilterFullMatch");
                Assert.Empty(window.Results);
                window.Get<TextBox>("tbSearch").Text = "KAWA";
                window.Pump(() => true);
                Assert.Equal(2, window.Results.Length);
                window.Check("cbFilterFullMatch", false);
                window.Get<TextBox>("tbSearch").Text = "";
                window.Check("cbFilterVAT");
                window.Get<ComboBox>("cbVATGroup").SelectedItem = "C";
                window.Pump(() => true);
                Assert.Equal(new[] { "02-11-2026 09:15 0000001/0001" }, window.Results);
                window.Check("cbFilterVAT", false);
                window.Get<TextBox>("tbUpToAmount").Text = "10";
                window.Check("cbUpToAmount");
                Assert.Equal(2, window.Results.Length);
                window.Check("cbUpToAmount", false);
                window.Check("cbFilterReportNumber");
                window.Get<ComboBox>("cbReportFrom").SelectedItem = "0002";
                window.Get<ComboBox>("cbReportTo").SelectedItem = "0002";
                window.Pump(() => true);
                Assert.Equal(new[] { "03-11-2026 09:00 0000008/0002" }, window.Results);
                window.Check("cbFilterReportNumber", false);
                window.Check("cbFilterPeriod");
                window.Get<DateTimePicker>("dtDateFrom").Value = new DateTime(2026, 11, 4);
                window.Pump(() => true);
                Assert.Equal(new[] { "04-11-2026 08:30 0000011/0003" }, window.Results);
                window.Check("cbFilterPeriod", false);
                window.Check("cbFilterMonth");
                Assert.Equal(4, window.Results.Length);
            }
        }

        [Fact]
        public void ChoosingALineShowsItsPrintoutAndLogo()
        {
            using (var window = Window.Opened(0))
            {
                window.Search("Paragony");
                window.Get<ListBox>("lbResult").SelectedIndex = 0;
                window.Pump(() => true);
                Assert.Contains("MLEKO 2%", window.Info);
                Assert.Contains(" S U M A   PLN", window.Info);
                Assert.NotNull(window.Get<PictureBox>("pbLogo").Image);
            }
        }

        [Fact]
        public void SummaryListsEachItemWithTotalsPerCurrency()
        {
            using (var window = Window.Opened(0))
            {
                window.Search("Paragony");
                // Names with Polish letters are found by a part of them, as the others are.
                window.Get<TextBox>("tbSearch").Text = "JAB";
                window.Pump(() => true);
                Assert.Equal(new[] { "03-11-2026 09:00 0000008/0002" }, window.Results);
                // A click at the middle of the summary button lands on the front visible control there.
                var summary = window.Get<RadioButton>("rbItemsShowSummary");
                var middle = new Point(summary.Left + summary.Width / 2, summary.Top + summary.Height / 2);
                Assert.Same(summary, window.Get<GroupBox>("gbSearchFilter").GetChildAtPoint(middle, GetChildAtPointSkip.Invisible));
                summary.Checked = true;
                window.Pump(() => true);
                Assert.Contains(window.Info.Split('\n'), l => l.Contains("SOK JABŁKOWY") && l.Contains(" x "));
                window.Get<TextBox>("tbSearch").Text = "BULKA";
                window.Pump(() => true);
                var lines = window.Info.Split('\n').Where(l => l.Contains("BULKA") && l.Contains(" x ")).ToArray();
                Assert.Equal(2, lines.Length);
                Assert.Contains("POZ.: 2", window.Info);
                Assert.Contains("KWOTA: 4.80", window.Info);
                // The second coffee was sold with a discount, and is counted at its lower value.
                window.Get<TextBox>("tbSearch").Text = "KAWA";
                window.Pump(() => true);
                Assert.Contains("POZ.: 2", window.Info);
                Assert.Contains("KWOTA: 48.98", window.Info);
            }
        }

        [Fact]
        public void NegativeAmountsAndQuantitiesKeepTheirSign()
        {
            Assert.Equal("-1.50", BrareVia.DataObject.GetString(-150));
            Assert.Equal("-0.05", BrareVia.DataObject.GetString(-5));
            Assert.Equal("-2.250", BrareVia.DataObject.GetQuantity(-2250));
            Assert.Equal("-0.500", BrareVia.DataObject.GetQuantity(-500));
        }

        [Fact]
        public void PrintedReceiptGivesItsTotalBuyerAndNumbers()
        {
            var sale = new SaleObject();
            Assert.True(sale.Parse(new[] {
                "              SKLEP TESTOWY",
                "             NIP: 5250001009",
                "0000003",
                "     PARAGON FISKALNY",
                "KAWA                 1.000x24.99 24.99 A",
                "",
                " -----------------------------------------",
                " S U M A   PLN                      24.99",
                "NIP NABYWCY:                   1234563218",
                "",
                "00003/0001 #001 KASJER 02-11-2026 12:00",
            }, "02-11-26 12:00:00 DST"));
            Assert.Equal("KAWA", sale.Items.Single().Name);
            Assert.Equal("PLN", sale.TotalCashCurrency);
            Assert.Equal("24.99", sale.TotalCash);
            Assert.Equal("1234563218", sale.NIP);
            Assert.Equal(3, sale.SaleNum);
            Assert.Equal(1, sale.ZReportNum);
        }

        [Fact]
        public void ReportRangeChosenBeforeLoadingLeavesTheFiltersWorking()
        {
            using (var window = new Window())
            {
                window.Check("cbFilterReportNumber");
                window.Get<ComboBox>("cbReportFrom").SelectedIndex = 2;
                window.Pump(() => true);
                using (var device = new Device())
                    window.Download(device.Address, 0);
                window.Get<ComboBox>("cbECRID").SelectedIndex = 0;
                window.Pump(() => true);
                Assert.Equal(4, window.Search("Paragony").Length);
            }
        }

        [Fact]
        public void ReportsGiveEachDailyReportAndThePeriodSummary()
        {
            using (var window = Window.Opened(0))
            {
                window.Get<RadioButton>("rbListReports").Checked = true;
                window.Pump(() => true);
                string full = window.Info;
                window.Get<RadioButton>("rbReportsShowShort").Checked = true;
                window.Pump(() => true);
                string summary = window.Info;
                Assert.Contains("NUMER RAPORTU                         0002", full);
                Assert.Contains("ŁĄCZNY RAPORT OKRESOWY", full);
                Assert.Contains("SKRÓCONY RAPORT OKRESOWY", summary);
                Assert.Contains("ŁĄCZNA NALEŻNOŚĆ                 37.26 PLN", summary);
                Assert.DoesNotContain("NUMER RAPORTU", summary);
                window.Check("cbFilterReportNumber");
                window.Get<ComboBox>("cbReportFrom").SelectedItem = "0002";
                window.Pump(() => true);
                Assert.Contains("ŁĄCZNA NALEŻNOŚĆ                  7.18 PLN", window.Info);
            }
        }

        [Fact]
        public void FiscalMemoryDocumentsAreListed()
        {
            using (var window = Window.Opened(1))
            {
                var all = window.Search("Wszystkie");
                Assert.Contains(all, l => l.EndsWith("Fiskalizacja"));
                Assert.Contains(all, l => l.EndsWith("Stawki PTU"));
                Assert.Equal(2, window.Search("Raporty Dobowe").Length);
                Assert.Equal(4, window.Search("Paragony").Length);
                window.Get<TextBox>("tbUpToAmount").Text = "10";
                window.Check("cbUpToAmount");
                Assert.Equal(2, window.Results.Length);
                window.Check("cbUpToAmount", false);
                Assert.Equal(1, window.Search("Paragony anulowane").Length);
                var events = window.Search("Zdarzenia");
                Assert.Equal(4, events.Length);

                window.Get<RadioButton>("rbListReports").Checked = true;
                window.Get<RadioButton>("rbReportsShowShort").Checked = true;
                window.Pump(() => true);
                Assert.Contains("ŁĄCZNA NALEŻNOŚĆ                 37.26 PLN", window.Info);
            }
        }
    }
}
