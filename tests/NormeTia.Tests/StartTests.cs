/*
 * Opens each menu entry from the map through AppHost's console, checks that the expected page
 * appears without a crash marker, and goes back to the map.
 */
using System.Collections.Generic;
using Xunit;

namespace NormeTia.Tests
{
    public class StartTests
    {
        [Fact]
        public void EveryMenuEntryOpensItsPageAndBackReturnsToTheMap()
        {
            // Maps each menu row to the page type name that the show output prints in parentheses.
            var pages = new Dictionary<string, string>
            {
                ["Trail_Notes"] = "TrailNotesListPage",
                ["Elevation_Profile"] = "ElevationProfilePage",
                ["Track_List"] = "TrackList",
                ["Track_Status"] = "TrackStatusListPage",
                ["Library"] = "LibraryListPage",
                ["Map_Types"] = "MapTypePage",
                ["Map_Markers"] = "SettingsPage",
                ["Offline_Maps"] = "DownloadOfflineMapsPage",
                ["Sync_Data"] = "WelcomePage",
                ["Trail_Maintenance_Survey"] = "TrailMaintenanceSurveyPage",
                ["Feedback"] = "FeedbackPage",
                ["TA_Registration"] = "TaRegistrationPage",
                ["Login"] = "AuthenticationPage",
            };
            Assert.Contains("(MapPage)", AppHost.Run("menu Map") + AppHost.Run("show"));
            foreach (var entry in pages)
            {
                // Each entry is opened from the map page, which the back step below returns to.
                string opened = AppHost.Run("menu " + entry.Key) + AppHost.Run("show");
                // The login row is only there while the walker is signed out.
                if (entry.Key == "Login" && opened.Contains("no menu row"))
                    continue;
                Assert.Contains($"({entry.Value})", opened);
                // The output must not carry the crash marker, which is checked again after going
                // back.
                Assert.DoesNotContain("[crash]", opened);
                string back = AppHost.Run("back") + AppHost.Run("show");
                Assert.Contains("(MapPage)", back);
                Assert.DoesNotContain("[crash]", back);
            }
            // Opens the map from a page other than the map, so menu navigation between two pages
            // is covered too.
            AppHost.Run("menu Library");
            Assert.Contains("(MapPage)", AppHost.Run("menu Map") + AppHost.Run("show"));
        }
    }
}
