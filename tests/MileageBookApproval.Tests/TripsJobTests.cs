/*
 * End-to-end tests of a report's trip list, opened with `pick` and the report's distance text.
 * They cover day grouping and the fields shown, loading and drawing a trip's route, rejecting and
 * withdrawing one trip's rejection, and the sixty days rule sheet.
 */
using System.IO;
using System.Linq;
using SQLite;
using Xunit;

namespace MileageBookApproval.Tests
{
    public class TripsJobTests
    {
        [Fact]
        public void TripsAreGroupedByDayWithTheFieldsTheSettingsTurnOn()
        {
            using var phone = new PhoneSession();
            phone.Login();
            var screen = phone.Send("pick 144.3 km");
            // Turns each indented line into either its trimmed text or just `row`, so only the
            // order of group headers and rows is compared.
            var rows = screen.Split('\n').Where(l => l.StartsWith("  ")).Select(l => l.Trim().StartsWith("row:") ? "row" : l.Trim());
            // Three day groups holding 2, 1 and 1 rows: four trips in all, matching the report's
            // trip count in the list.
            Assert.Equal(new[] { "group: Tuesday, 03 March 2026", "row", "row", "group: Tuesday, 10 March 2026", "row", "group: Saturday, 14 March 2026", "row" }, rows);
            Assert.Contains("row: Time: | 08:05 - 08:52 | [icon_map_pin.png] | Vesterbrogade 14, 1620 København V | Københavnsvej 210, 4000 Roskilde"
                + " | Odometer: | 48210 - 48245 | Trip type: | Business | Purpose: | Customer visit Roskilde | Project: | P-1042"
                + " | Notes: | Quarterly meeting with Roskilde Tools | Distance | 34.6 km | [Reject]", screen);

            // The AD approver's account turns the odometer, the trip types and the ID field off.
            using var other = new PhoneSession();
            // This second session has its own HOME and server, so it shares nothing with the first
            // one. Typing the email alone reaches the list.
            other.Send("type Email ben.ad@example.test");
            Assert.Contains("row: Time: | 08:00 - 09:55 | [icon_map_pin.png] | Amagerbrogade 50, 2300 København S | Ørbækvej 350, 5220 Odense SØ"
                + " | Purpose: | Trade fair Odense | Notes: | Second fair day, booth 14 | Distance | 141.2 km | [Reject]", other.Send("pick 282.0 km"));
        }

        [Fact]
        public void TripRouteLoadsStoresAndDrawsAndOpensFullScreen()
        {
            // The expected drawing: four points, plus start and stop markers for the trip's two
            // addresses.
            const string route = "map: route 4 points (55.6736, 12.5618) -> (55.6437, 12.1189)\nmarker: Start | Vesterbrogade 14, 1620 København V\nmarker: Stop | Københavnsvej 210, 4000 Roskilde\n";
            using var phone = new PhoneSession();
            phone.Login();
            // Before any pin is tapped, no route has been loaded.
            Assert.Contains("map: no route", phone.Send("pick 144.3 km"));
            // Tapping the first trip's pin loads its route, draws it and shows the selected pin
            // icon.
            var screen = phone.Send("tap icon_map_pin.png 1");
            Assert.Contains(route, screen);
            Assert.Contains("[icon_map_pin_selected.png]", screen);
            // The loaded points are stored: four coordinate rows for that trip, matched by its ID
            // text.
            using (var db = new SQLiteConnection(Path.Combine(phone.Home, "Documents", "MileagebookApprovalDB.sqlite")))
                Assert.Equal(4, db.ExecuteScalar<int>("SELECT COUNT(*) FROM TripCoordinate WHERE TripID = ?", "3f2a5c11-0b7e-4c55-9d1a-000000005001"));
            // The full-screen map page shows the same route.
            screen = phone.Send("tap icon_expand_map.png");
            Assert.Contains("page: MapForm", screen);
            Assert.Contains(route, screen);
        }

        [Fact]
        public void RejectOneTripWithAReasonAndWithdrawIt()
        {
            using var phone = new PhoneSession();
            phone.Login();
            phone.Send("pick 144.3 km");
            // Without network nothing is sent, so nothing is rejected, here or after withdrawing below.
            phone.Send("offline");
            phone.Send("tap Reject 2");
            phone.Send("type Wrong route");
            Assert.Contains("dialog: Connection failed | There is no network connection.", phone.Send("tap Reject"));
            phone.Send("answer OK");
            // Cancelling the reject page after the failed send leaves the trip unmarked.
            Assert.DoesNotContain("Rejected", phone.Send("tap Cancel"));
            phone.Send("online");
            phone.Send("tap Reject 2");
            phone.Send("type Wrong route");
            // With network, the trip shows `Rejected`, its reason and an `Undo reject` button.
            Assert.Contains("Return from Roskilde | Project: | P-1042 | Notes: | Rejected | Wrong route | Distance | 35.3 km | [Undo reject]", phone.Send("tap Reject"));
            // A restart logs in again, and the login reply replaces the stored reports with the server's.
            phone.RestartPhone();
            // The rejection survives the restart, so the login reply from the server carries it.
            Assert.Contains("Rejected | Wrong route | Distance | 35.3 km | [Undo reject]", phone.Send("pick 144.3 km"));
            phone.Send("offline");
            phone.Send("tap Undo reject");
            // Undoing offline fails, and after `OK` the trip still shows as rejected.
            Assert.Contains("Rejected | Wrong route | Distance | 35.3 km | [Undo reject]", phone.Send("answer OK"));
            phone.Send("online");
            // Online, the undo removes the rejection, and the restart below confirms that the
            // server no longer has it either.
            Assert.DoesNotContain("Wrong route", phone.Send("tap Undo reject"));
            phone.RestartPhone();
            Assert.DoesNotContain("Rejected", phone.Send("pick 144.3 km"));
        }

        [Fact]
        public void SixtyDaysRuleSheetOfTheReportThatHasOne()
        {
            using var phone = new PhoneSession();
            phone.Login();
            // Only the report picked second carries the rule icon.
            Assert.DoesNotContain("icon_60_days_rule.png", phone.Send("pick 144.3 km"));
            phone.Send("back");
            Assert.Contains("image: [icon_60_days_rule.png]", phone.Send("pick 264.6 km"));
            var screen = phone.Send("tap icon_60_days_rule.png");
            Assert.Contains("page: SixtyDaysRuleSheetForm", screen);
            // The sheet lists each identifier with its total, one row each.
            Assert.Contains("  row: Hillerødvej 12, 3400 Hillerød | 38\n  row: Ørbækvej 350, 5220 Odense SØ | 1\n", screen);
        }
    }
}
