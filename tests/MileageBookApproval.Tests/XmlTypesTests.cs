/*
 * Checks that the request and reply XML types survive `ToXML` followed by `ParseXML`. It builds
 * full object graphs with nested lists, enums, a decimal, a Guid and a DateTime, then compares
 * selected fields after parsing.
 */
using System;
using System.Collections.Generic;
using TalteLor.Approval.Xml;
using Xunit;

namespace MileageBookApproval.Tests
{
    public class XmlTypesTests
    {
        [Fact]
        public void RequestAndReplyRoundTrip()
        {
            var request = new ApprovalXml
            {
                LoginInfo = new LoginInfo { Email = "anna@example.test", Password = "pw", LastSyncDateTimeTicks = 42, IsADUser = true },
                Device = new Device { OS = "Android", Model = "Pixel", AppVersion = "1.2" },
                TripReportTripAction = new TripReportTripAction { ReportID = 7, TripID = 3, Action = TripReportActionType.Rejected, RejectComment = "wrong", RejectDateTime = new DateTime(2026, 5, 1, 10, 0, 0) },
            };
            // The round trip happens in memory, with no server involved.
            var parsedRequest = ApprovalXml.ParseXML(request.ToXML());
            Assert.Equal("anna@example.test", parsedRequest.LoginInfo.Email);
            Assert.True(parsedRequest.LoginInfo.IsADUser);
            Assert.Equal(42, parsedRequest.LoginInfo.LastSyncDateTimeTicks);
            Assert.Equal("Pixel", parsedRequest.Device.Model);
            Assert.Equal(TripReportActionType.Rejected, parsedRequest.TripReportTripAction.Action);
            Assert.Equal("wrong", parsedRequest.TripReportTripAction.RejectComment);
            // Only the DateTime value is compared; its `Kind` is not checked.
            Assert.Equal(new DateTime(2026, 5, 1, 10, 0, 0), parsedRequest.TripReportTripAction.RejectDateTime);
            // A report action that was never set parses back as null.
            Assert.Null(parsedRequest.TripReportAction);

            var tripId = Guid.NewGuid();
            var reply = new ApprovalResultXml
            {
                Result = new Result { Success = false, ErrorCode = ResultErrorCode.ReportAlreadyRejected },
                Settings = new Settings { UseOdometer = true, IDFieldType = IDFieldLableType.Project, Unit = DistanceUnit.Miles, AllowSingleTripRejection = true },
                CoordinateSet = new TripCoordinateSet { TripID = tripId, Coordinates = new List<TripCoordinate> { new TripCoordinate { Latitude = 55.5, Longitude = 12.25, SortKey = 2 } } },
                Reports = new List<TripReport>
                {
                    new TripReport
                    {
                        ID = 7, UserName = "Bo", TotalAmount = 123.45m, NumberOfTrips = 1,
                        Trips = new List<Trip> { new Trip { TripID = 3, UniqueID = tripId, FromAddressFormatted = "A", TripType = TripType.Private, DistanceTotal = 12.5 } },
                        SixtyDaysRuleSheetTotalItems = new List<SixtyDaysRuleSheetTotalItem> { new SixtyDaysRuleSheetTotalItem { Identifier = "Site X", Total = 61, ReportID = 7 } },
                        TripRejectHistoryItems = new List<TripRejectHistory> { new TripRejectHistory { TripID = 3, ReportID = 7, Reason = "no", RejectedByName = "Cy" } },
                    },
                },
            };
            // The reply is a failure, yet it still carries settings, coordinates and reports. All
            // of them must come back from parsing.
            var parsedReply = ApprovalResultXml.ParseXML(reply.ToXML());
            Assert.False(parsedReply.Result.Success);
            Assert.Equal(ResultErrorCode.ReportAlreadyRejected, parsedReply.Result.ErrorCode);
            Assert.Equal(IDFieldLableType.Project, parsedReply.Settings.IDFieldType);
            Assert.Equal(DistanceUnit.Miles, parsedReply.Settings.Unit);
            // The coordinate set and the trip share one Guid, so both Guid fields are checked
            // against it.
            Assert.Equal(tripId, parsedReply.CoordinateSet.TripID);
            Assert.Equal(12.25, parsedReply.CoordinateSet.Coordinates[0].Longitude);
            var report = Assert.Single(parsedReply.Reports);
            // 123.45 must come back as exactly the same decimal.
            Assert.Equal(123.45m, report.TotalAmount);
            Assert.Equal(tripId, report.Trips[0].UniqueID);
            Assert.Equal(TripType.Private, report.Trips[0].TripType);
            Assert.Equal(61, report.SixtyDaysRuleSheetTotalItems[0].Total);
            Assert.Equal("Cy", report.TripRejectHistoryItems[0].RejectedByName);
        }
    }
}
