/*
 * Builds a list cell that shows one trip report as a card. The card has a header with the name,
 * the date range and an arrow button. Below it come a stats row for trips, distance and amount, a
 * web view for the calculation log, an optional reject-history box, and reject and approve
 * buttons. Report values come from bindings on the cell's BindingContext, which every handler
 * casts to TripReport. The arrow and reject buttons push a page through the owning ReportsForm.
 * Approve asks for confirmation, then starts a ConnectionManager request whose Success or Failed
 * event is posted to the main thread to restore the buttons, hide the shared indicator and refresh
 * the list or show an error.
 */
using MileageBook.Approval.Forms.Connection;
using MileageBook.Approval.Forms.Controls;
using MileageBook.Approval.Forms.Data;
using MileageBook.Approval.Forms.Utilities;
using System;
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.UI
{
	public class TripReportCell : ViewCell
	{
		/// <summary>
		/// Forwards to the owning ReportsForm, so every cell built with the same form shares one
		/// indicator; the setter writes only when the value actually changes.
		/// </summary>
		public bool ShowActivityIndicator { get => ReportsForm.ShowActivityIndicator; set { if (ReportsForm.ShowActivityIndicator != value) { ReportsForm.ShowActivityIndicator = value; } } }

		/// <summary>
		/// Owning form; supplies navigation, the shared activity indicator and the list refresh
		/// after an approval.
		/// </summary>
		private ReportsForm ReportsForm;

		/// <summary>
		/// Shared by all three button handlers; it is set while a handler awaits its navigation or
		/// dialog.
		/// </summary>
		private bool isNavigating = false;

		/// <summary>
		/// Kept as a field, like approveButton, so BeginConnect and the completion handlers can
		/// disable and re-enable both buttons.
		/// </summary>
		private MBButton rejectButton;

		private MBButton approveButton;

		public TripReportCell(ReportsForm reportsForm)
		{
			ReportsForm = reportsForm;

			//First layer
			MBLabel userNameLabel = new MBLabel { HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 20 };
			// Bindings resolve against the cell's BindingContext; nameof keeps the path in step
			// with the TripReport property if it is renamed.
			userNameLabel.SetBinding(Label.TextProperty, nameof(TripReport.UserName));

			MBLabel dateRangeLabel = new MBLabel { FontSize = 14, LineBreakMode = LineBreakMode.NoWrap };
			dateRangeLabel.SetBinding(Label.TextProperty, nameof(TripReport.FromToDateString));

			ReportIconStackLayout reportIconStackLayout = new ReportIconStackLayout { Padding = new Thickness(5.0, 2.8, 0.0, 0.0) };

			Button rightArrowButton = new Button { Image = "icon_arrow_right_darkblue.png", BackgroundColor = Color.Transparent, WidthRequest = 30, HeightRequest = 30 };
			rightArrowButton.Clicked += RightArrowButton_Clicked;

			var headerStack = new MBStackLayout { BackgroundColor = Color.Transparent };
			headerStack.Children.Add(AddLeftPadding(userNameLabel));
			headerStack.Children.Add(AddLeftPadding(dateRangeLabel));

			// The star column gives the name and date stack whatever width is left after the fixed
			// 100-unit icon column and the auto column sized to the 30-wide arrow.
			Grid headerGrid = new Grid
			{
				RowDefinitions = {
					new RowDefinition { Height = new GridLength(53.7, GridUnitType.Absolute) }
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) },
					new ColumnDefinition { Width = GridLength.Auto }
				},
				Margin = new Thickness(1, 1, 2, 0),			
				BackgroundColor = Color.FromRgb(247,247,247),
				IsClippedToBounds = true
			};
			// Children.Add(view, left, right, top, bottom) takes exclusive right and bottom
			// bounds, so 0, 1, 0, 1 means column 0, row 0 only.
			headerGrid.Children.Add(headerStack, 0, 1, 0, 1);
			headerGrid.Children.Add(reportIconStackLayout, 1, 2, 0, 1);
			headerGrid.Children.Add(rightArrowButton, 2, 3, 0, 1);

			//Stats Layer
			MBLabel amountCaption = new MBLabel { TextColor = Color.FromRgb(149, 152, 154), Text = LocalizationManager.GetString("Amount"), HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 12, Margin = new Thickness(5, 0, 0, 0) };

			MBLabel amountText = new MBLabel { HorizontalOptions = LayoutOptions.CenterAndExpand, FontSize = 22, HorizontalTextAlignment = TextAlignment.Center };
			amountText.SetBinding(Label.TextProperty, nameof(TripReport.TotalAmountString));

			MBLabel distanceCaption = new MBLabel { TextColor = Color.FromRgb(149, 152, 154), Text = LocalizationManager.GetString("DistanceLabel"), HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 12, Margin = new Thickness(5, 0, 0, 0) };

			MBLabel distanceText = new MBLabel { HorizontalOptions = LayoutOptions.CenterAndExpand, FontSize = 22, HorizontalTextAlignment = TextAlignment.Center };
			distanceText.SetBinding(Label.TextProperty, nameof(TripReport.TotalDistanceString));

			MBLabel tripsCaption = new MBLabel { TextColor = Color.FromRgb(149, 152, 154), Text = LocalizationManager.GetString("Trips"), HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 12, Margin = new Thickness(5, 0, 0, 0) };
			MBLabel tripsText = new MBLabel { HorizontalOptions = LayoutOptions.CenterAndExpand, FontSize = 22, HorizontalTextAlignment = TextAlignment.Center };
			tripsText.SetBinding(Label.TextProperty, nameof(TripReport.TotalTripsString));

			MBStackLayout amountStack = new MBStackLayout();
			amountStack.Children.Add(amountCaption);
			amountStack.Children.Add(AddTopPadding(amountText));

			MBStackLayout distanceStack = new MBStackLayout();
			distanceStack.Children.Add(distanceCaption);
			distanceStack.Children.Add(AddTopPadding(distanceText));

			MBStackLayout tripsStack = new MBStackLayout();
			tripsStack.Children.Add(tripsCaption);
			tripsStack.Children.Add(AddTopPadding(tripsText));

			BoxView boxView1 = new BoxView { HeightRequest = 49, WidthRequest = 0.5, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, Margin = new Thickness(0, 0, 0, 5), Color = Color.FromRgb(149, 152, 154) };
			BoxView boxView2 = new BoxView { HeightRequest = 49, WidthRequest = 0.5, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, Margin = new Thickness(0, 0, 0, 5), Color = Color.FromRgb(149, 152, 154) };

			MBFrameBorder statsFrame = new MBFrameBorder{CornerRadius = 0};

			// The three star columns split the spare width equally for the stats, and the two auto
			// columns are only as wide as the 0.5-wide separators.
			var statsGrid = new Grid
			{
				RowDefinitions = {
					new RowDefinition { Height = new GridLength(75, GridUnitType.Absolute) }
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star },
				},
				BackgroundColor = Color.Transparent
			};
			// The frame spans all five columns and is added first, so it is drawn beneath the
			// stacks added after it.
			statsGrid.Children.Add(statsFrame, 0, 5, 0, 1);
			// Left to right the order is trips, distance, amount, which is the reverse of the
			// order the stacks were created in.
			statsGrid.Children.Add(tripsStack, 0, 1, 0, 1);
			statsGrid.Children.Add(boxView2, 1, 2, 0, 1);
			statsGrid.Children.Add(distanceStack, 2, 3, 0, 1);
			statsGrid.Children.Add(boxView1, 3, 4, 0, 1);
			statsGrid.Children.Add(amountStack, 4, 5, 0, 1);

			//Calculation layer
			MBLabel calculationLabel = new MBLabel { TextColor = Color.FromRgb(149, 152, 154), FontSize = 12, Text = LocalizationManager.GetString("CalculationHeader"), HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(5, 0, 0, 0) };

			MBWebView webView = new MBWebView { HeightRequest = UIConstants.WebViewHeight, WidthRequest = UIConstants.WebViewWidth, BackgroundColor = AppDevice.OnPlatform(Color.Transparent, Color.Transparent, Color.FromHex("#254b81")), HorizontalOptions = LayoutOptions.Center };
			webView.SetBinding(WebView.SourceProperty, nameof(TripReport.CalculationLogHTML));

			MBStackLayout calculationStack = new MBStackLayout { Margin = new Thickness(30, 15, 30, 5) };
			calculationStack.Children.Add(webView);

			//Reject layer
			Image imageAlert = new Image { Source = "icon_alert.png", HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(10, 5, 0, 5) };

			MBLabel rejectHistoryLabel = new MBLabel { FontSize = 16, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
			rejectHistoryLabel.SetBinding(Label.TextProperty, nameof(TripReport.RejectHistoryText));

			// All four lines go into the same cell spanning both columns. Their alignment options
			// push each to one edge, framing the alert image and text: top and bottom fill the
			// width at height 1, left and right fill the height at width 1.5.
			BoxView boxViewTop = new BoxView { Color = Color.Black, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, HeightRequest = 1, WidthRequest = 1.5 };
			BoxView boxViewBottom = new BoxView { Color = Color.Black, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.EndAndExpand, HeightRequest = 1, WidthRequest = 1.5 };
			BoxView boxViewLeft = new BoxView { Color = Color.Black, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, WidthRequest = 1.5 };
			BoxView boxViewRight = new BoxView { Color = Color.Black, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, WidthRequest = 1.5 };

			var rejectStack = new Grid
			{
				Margin = new Thickness(15, 0, 15, 10),
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star }
				}
			};

			rejectStack.Children.Add(imageAlert, 0, 1, 0, 1);
			rejectStack.Children.Add(rejectHistoryLabel, 1, 2, 0, 1);
			rejectStack.Children.Add(boxViewTop, 0, 2, 0, 1);
			rejectStack.Children.Add(boxViewBottom, 0, 2, 0, 1);
			rejectStack.Children.Add(boxViewLeft, 0, 2, 0, 1);
			rejectStack.Children.Add(boxViewRight, 0, 2, 0, 1);
			// The whole reject box is shown only when the report's ShowRejectHistory is true.
			rejectStack.SetBinding(Grid.IsVisibleProperty, nameof(TripReport.ShowRejectHistory));

			rejectButton = new MBButton { Text = LocalizationManager.GetString("ButtonReject"), HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0,0,10,0) };
			rejectButton.Clicked += RejectButton_Clicked;

			approveButton = new MBButton { Text = LocalizationManager.GetString("ButtonApprove"), HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(10,0,0,0) };
			approveButton.Clicked += ApproveButton_Clicked;

			Grid buttonContainer = new Grid
			{
				Padding = new Thickness(10,0,10,15),
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Star },
				}
			};
			// The two star columns give each button half of the width.
			buttonContainer.Children.Add(rejectButton, 0, 1, 0, 1);
			buttonContainer.Children.Add(approveButton, 1, 2, 0, 1);

			MBFrameBorder frameBorder = new MBFrameBorder();

			Grid cardGrid = new Grid
			{
				Padding = new Thickness(10, 10, 10, 0),
				RowSpacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions = {
					new RowDefinition{Height = GridLength.Auto }, //title
					new RowDefinition{Height = GridLength.Auto }, //stats
					new RowDefinition{Height = GridLength.Auto }, //calculation label
					new RowDefinition{Height = GridLength.Auto }, //webview
					new RowDefinition{Height = GridLength.Auto }, //reject history view
					new RowDefinition{Height = GridLength.Auto }  //buttons
				},
				ColumnDefinitions = 
				{
					new ColumnDefinition { Width = GridLength.Star }
				}
			};
			int rowCount = 0;
			// The frame spans rows 0 to 5 (bottom bound 6 is exclusive) and is added before the
			// content so it sits behind it. The 6 must match the six row definitions. rowCount
			// places each section in the next row, so adding a section needs a new RowDefinition
			// and a larger frame span.
			cardGrid.Children.Add(frameBorder, 0, 1, 0, 6);
            cardGrid.Children.Add(headerGrid, 0, 1, rowCount, rowCount + 1); rowCount++;
			cardGrid.Children.Add(statsGrid, 0, 1, rowCount, rowCount + 1); rowCount++;
			cardGrid.Children.Add(calculationLabel, 0, 1, rowCount, rowCount + 1); rowCount++;
			cardGrid.Children.Add(calculationStack, 0, 1, rowCount, rowCount + 1); rowCount++;
			cardGrid.Children.Add(rejectStack, 0, 1, rowCount, rowCount + 1); rowCount++;
			cardGrid.Children.Add(buttonContainer, 0, 1, rowCount, rowCount + 1); rowCount++;
			View = cardGrid;
		}

		/// <summary>
		/// Opens the trips page for this cell's report.
		/// </summary>
		private async void RightArrowButton_Clicked(object sender, EventArgs e)
		{
			if (isNavigating)
			{
				return;
			}
			isNavigating = true;
			// isNavigating stays true until the pushed page's navigation task completes. Repeated
			// taps on the arrow, reject or approve buttons during that time are dropped.
			await ReportsForm.NavigateTo(new TripsForm((TripReport)BindingContext));
			isNavigating = false;
		}

		/// <summary>
		/// Only opens the reject-comment page; the rejection itself is not sent from this cell.
		/// </summary>
		private async void RejectButton_Clicked(object sender, EventArgs e)
		{
			if (isNavigating)
			{
				return;
			}
			isNavigating = true;
			await ReportsForm.NavigateTo(new RejectCommentForm((TripReport)BindingContext));
			isNavigating = false;
		}

		/// <summary>
		/// isNavigating covers only the confirmation dialog. BeginConnect returns as soon as the
		/// request starts, so the flag clears before any result arrives, and the disabled buttons
		/// are what block repeat taps during the request.
		/// </summary>
		private async void ApproveButton_Clicked(object sender, EventArgs e)
		{
			if (isNavigating)
			{
				return;
			}
			isNavigating = true;
			var result = await Application.Current.MainPage.DisplayAlert(
				LocalizationManager.GetString("ApproveCaption"),
				LocalizationManager.GetString("ApproveText"),
				LocalizationManager.GetString("ApproveYes"),
				LocalizationManager.GetString("ApproveNo"));
			// result is true when the ApproveYes button is tapped.
			if (result)
			{
				// Tracking runs before BeginConnect, so it records a confirmed attempt even when
				// BeginConnect stops early for lack of network or the server later refuses.
				TrackerManager.Track("Report approved", "ReportID", ((TripReport)BindingContext).ReportID.ToString());
				BeginConnect();
			}
			isNavigating = false;
		}

		/// <summary>
		/// With no network it shows an alert and returns, leaving the buttons enabled and the
		/// indicator unchanged. Otherwise it disables both buttons and shows the indicator. It
		/// subscribes to both events before calling Approve, so an event raised during Approve is
		/// still handled. A new ConnectionManager is created for each attempt.
		/// </summary>
		private void BeginConnect()
		{
			if (!NetworkManager.IsNetworkAvailable())
			{
				// The alert is not awaited, so the method returns while it is still on screen.
				Application.Current.MainPage.DisplayAlert(LocalizationManager.GetString("ConnectionFailedCaption"), LocalizationManager.GetString("ConnectionNoNetworkMessage"), LocalizationManager.GetString("ErrorButton"));
				return;
			}
			rejectButton.IsEnabled = false;
			approveButton.IsEnabled = false;
			ShowActivityIndicator = true;
			ConnectionManager cm = new ConnectionManager();
			cm.Success += Connection_Success;
			cm.Failed += Connection_Failed;
			cm.Approve(GetUser(), (TripReport)BindingContext);
		}

		private User GetUser()
		{
			// The approval is sent as the user currently logged in, read from app storage.
			return MileageBookApprovalApp.App.AppStorage.LoggedInUser;
		}

		/// <summary>
		/// The UI work is posted to the main thread rather than run on whatever thread raised the
		/// event. The sender is passed on so its ResultXml can be read.
		/// </summary>
		void Connection_Success(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				OnConnectionSucceeded((ConnectionManager)sender);
			});
		}

		/// <summary>
		/// The failure arguments are not used; every failure shows the same connection message.
		/// </summary>
		void Connection_Failed(object sender, FailedEventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				OnConnectionFailed();
			});
		}

		/// <summary>
		/// Success here means a response arrived, and the result's Success flag picks the branch.
		/// On approval the report is marked Approved and updated, then the list is refreshed. On
		/// refusal the server's error code is turned into the message text by FromResultErrorCode.
		/// </summary>
		private void OnConnectionSucceeded(ConnectionManager cm)
		{
			// Both buttons are re-enabled before the branch, so they come back whether the server
			// accepted or refused.
			rejectButton.IsEnabled = true;
			approveButton.IsEnabled = true;
			if (cm.ResultXml.Result.Success)
			{
				((TripReport)BindingContext).State = ApprovalState.Approved;
				((TripReport)BindingContext).Update();
				ShowActivityIndicator = false;
				ReportsForm.UpdateReportList();
			}
			else
			{
				ShowActivityIndicator = false;
				Application.Current.MainPage.DisplayAlert(LocalizationManager.GetString("ErrorCaption"), ConnectionManager.FromResultErrorCode(cm.ResultXml.Result.ErrorCode), LocalizationManager.GetString("ErrorButton"));
			}
		}

		private void OnConnectionFailed()
		{
			rejectButton.IsEnabled = true;
			approveButton.IsEnabled = true;
			//Unable to connect to server.
			ShowActivityIndicator = false;
			Application.Current.MainPage.DisplayAlert(LocalizationManager.GetString("ConnectionFailedCaption"), LocalizationManager.GetString("ConnectionFailedMessage"), LocalizationManager.GetString("ErrorButton"));
			// Wait(200) blocks for at most 200 ms on the back navigation, then returns whether or
			// not it has finished.
			ReportsForm.NavigateBack().Wait(200);
		}

		/// <summary>
		/// Each call makes a new wrapper, so each label gets its own 10-unit left inset.
		/// </summary>
		private StackLayout AddLeftPadding(Label label)
		{
			StackLayout labelLayout = new StackLayout { Padding = new Thickness(10, 0, 0, 0)};
			labelLayout.Children.Add(label);
			return labelLayout;
		}

		/// <summary>
		/// The 10-unit top inset separates a stats value from its caption above it.
		/// </summary>
		private StackLayout AddTopPadding(Label label)
		{
			StackLayout labelLayout = new StackLayout { Padding = new Thickness(0, 10, 0, 0)};
			labelLayout.Children.Add(label);
			return labelLayout;
		}
	}
}
