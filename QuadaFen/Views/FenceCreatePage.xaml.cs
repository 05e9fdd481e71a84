/*
 * A form page for a new fence. Its radio buttons and toggles write the fence type, status and
 * enter/exit alert flags into a view model that is also its binding context. While IsModified is
 * true, the back gesture is blocked, and a closing hook registered with AppShell asks before
 * unsaved data is discarded. The Next button checks the input and then pushes the map page, which
 * shares the same view model instance.
 */
using QuadaFen.Controls;
using QuadaFen.Resources;
using QuadaFen.Util;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FenceCreatePage : ContentPageNoBack
	{
		readonly QuadaFen.ViewModels.FenceCreateViewModel _viewModel;
		/// <summary>
		/// Holds the navigation stack depth taken in OnAppearing. For example, if the depth is 2
		/// when the page appears, it becomes 3 after the map page is pushed, so a second tap on
		/// Next returns early instead of pushing another page.
		/// </summary>
		public int CurrentPageLevel { get; set; }
		public FenceCreatePage ()
		{
			InitializeComponent ();

			this.BindingContext = _viewModel = new QuadaFen.ViewModels.FenceCreateViewModel();
			// This is the view model's PropertyChanged, so IsModified is re-read whenever a
			// view model property changes.
			_viewModel.PropertyChanged += ViewModel_PropertyChanged;
		}

		void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.IsBackGestureAllowed = !_viewModel.IsModified;
		}

		#region 页面关闭确认
		/// <summary>
		/// Completes the waiter exactly once. When nothing is modified, it returns false without a
		/// prompt; otherwise it returns whatever the alert dialog gives back.
		/// </summary>
		async void OnPageClosing(TaskCompletionSource<bool> shouldCancelWaiter)
		{
			bool ret = false;
			if(_viewModel.IsModified)
			{
				ret = await PopupAlert.DisplayAsync(AppResources.Notice, AppResources.UnsavedDataWarning, AppResources.ContinueEdit, AppResources.Quit);
			}

			shouldCancelWaiter.SetResult(ret);
		}
		#endregion


		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The hook is set only while this page is visible and is cleared in OnDisappearing, so
			// other pages never run this prompt.
			AppShell.PageClosing = OnPageClosing;
			_viewModel.OnAppearing();
			CurrentPageLevel = Shell.Current.Navigation.NavigationStack.Count;

		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Undoes any block set by ViewModel_PropertyChanged, so the gesture stays allowed
			// after the page leaves.
			this.IsBackGestureAllowed = true;

			AppShell.PageClosing = null;
		}

		#region Selectors
		protected async void OnNextButtonClicked(object sender, EventArgs e)
		{
			Logger.o.Info("FenceCreatePage.OnNextButtonClicked: " + Shell.Current.Navigation.NavigationStack.Count.ToString());
			if (Shell.Current.Navigation.NavigationStack.Count > CurrentPageLevel)
			{
				return;
			}

			// An empty name and having both alerts off show the same toast and stop before
			// navigation.
			if (string.IsNullOrEmpty(FenceNameEntry.Text))
			{
				await PopupToast.Display(AppResources.FillAll, null);
				return;
			}

			if (_viewModel.EnterAlert == false && _viewModel.ExitAlert == false)
			{
				await PopupToast.Display(AppResources.FillAll, null);
				return;
			}

			// A new fence is drawn on the map, so the save creates it.
			_viewModel.MapModified = true;
			await Navigation.PushAsync(new FenceCreateMapPage(_viewModel));
		}

		#endregion

		private void OnRadioButtonCheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			//被选中
			if (e.Value == true)
			{
				var radioButton = (RadioButton)sender;
				// The fence type is the localized button text, so the stored value depends on the
				// app language; the quadrilateral's English text ("Rectangle") is no type name.
				_viewModel.FenceType = radioButton == QuadrilateralRadioButton ? "Quadrilateral" : radioButton.Content.ToString();

				Logger.o.Info("FenceCreatePage.OnRadioButtonCheckedChanged: " + radioButton.Content.ToString());
			}
		}

		private void OnRadioButtonCheckedChanged2(object sender, CheckedChangedEventArgs e)
		{
			//被选中
			if (e.Value == true)
			{
				var radioButton = (RadioButton)sender;
			}
		}

		private void OnToggled(object sender, ToggledEventArgs e)
		{
			Logger.o.Info("FenceCreatePage.OnToggled: " + e.Value.ToString());
			if (e.Value)
			{
				// The status is stored as the string "1" or "0", not as a bool.
				_viewModel.FenceStatus = "1";
			}
			else
			{
				_viewModel.FenceStatus = "0";
			}
			// This handler and the two alert handlers below mark the form as modified, which feeds
			// the back-gesture and closing checks.
			_viewModel.IsModified = true;
		}

		private void OnToggledEnterAlert(object sender, ToggledEventArgs e)
		{
			Logger.o.Info("FenceCreatePage.OnToggled: " + e.Value.ToString());
			if (e.Value)
			{
				// Next needs at least one of EnterAlert or ExitAlert to be true.
				_viewModel.EnterAlert = true;
			}
			else
			{
				_viewModel.EnterAlert = false;
			}
			_viewModel.IsModified = true;
		}

		private void OnToggledExitAlert(object sender, ToggledEventArgs e)
		{
			Logger.o.Info("FenceCreatePage.OnToggled: " + e.Value.ToString());
			if (e.Value)
			{
				_viewModel.ExitAlert = true;
			}
			else
			{
				_viewModel.ExitAlert = false;
			}
			_viewModel.IsModified = true;
		}

		
	}
}
