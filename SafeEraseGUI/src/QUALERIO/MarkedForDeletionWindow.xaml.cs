/*
 * Shows the tasks marked for deletion, bound to a TaskCollectionViewModel that is filled off the
 * UI thread. The constructor creates the model as data context and starts a BackgroundWorker. Its
 * work handler dims the content, shows a progress panel and calls CreateCollections; its completed
 * handler restores the content. The close button cancels the worker before closing, and several
 * mouse handlers clear any override cursor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.ComponentModel;

namespace QUALERIO
{
	/// <summary>
	/// Interaction logic for MarkedForDeletionWindow.xaml
	/// </summary>
	public partial class MarkedForDeletionWindow : Window
	{
		#region Private Members
		TaskCollectionViewModel model;
		BackgroundWorker backgroundWorker = new BackgroundWorker();
		#endregion
		#region Ctor. Dtor.
		public MarkedForDeletionWindow()
		{
			try
			{
				InitializeComponent();
				try
				{
					// Centering needs the main window as owner; if assigning it throws, the window
					// stays on top and is placed from Helper.GetPos instead.
					Owner = MainWindow.main;
					WindowStartupLocation = WindowStartupLocation.CenterOwner;
				}
				catch
				{
					Topmost = true;
					var p = Helper.GetPos(this);
					try
					{
						Top = p.X;
						Left = p.Y;
					}
					catch
					{
					}
				}

				model = new TaskCollectionViewModel();
				DataContext = model;

				// Required before Button_Click calls CancelAsync, which otherwise throws
				// InvalidOperationException.
				backgroundWorker.WorkerSupportsCancellation = true;
				backgroundWorker.DoWork += backgroundWorker_DoWork;
				backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
				if (!backgroundWorker.IsBusy)
				{
					backgroundWorker.RunWorkerAsync();
				}
			}
			catch { }
		}
		void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				Helper.LoadWindowButtonsAndTitle(this, false);
				Mouse.OverrideCursor = null;
			}
			catch
			{
			}

		}
		#endregion

		private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// DoWork runs on a pool thread, so the UI changes are posted to the dispatcher instead
			// of being made here.
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
				new Action(
				() =>
				{
					MainContent.Opacity = 0.20;
					Progressparent.Visibility = Visibility.Visible;
				}
				));

			try
			{
				// Exceptions are swallowed, so the worker ends normally and the completed handler
				// still restores the view.
				model?.CreateCollections();
			}
			catch
			{
			}
		}

		private void backgroundWorker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
		{
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
				new Action(
				() =>
				{
					MainContent.Opacity = 1;
					Progressparent.Visibility = Visibility.Collapsed;
				}
				));
		}

		private void Window_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
				this.DragMove();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			backgroundWorker.CancelAsync();
			Close();
		}

		private void MainContent_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			var s = (ScrollViewer)sender;
			// Delta is positive when the wheel rolls up: a delta of 120 at offset 300 scrolls to
			// 180. Marking the event handled stops the inner grid from scrolling as well.
			s.ScrollToVerticalOffset(s.VerticalOffset - e.Delta);
			e.Handled = true;
		}

		private void Dg_MouseEnter(object sender, MouseEventArgs e)
		{
			Mouse.OverrideCursor = null;
		}

		private void DataGridRow_MouseEnter(object sender, MouseEventArgs e)
		{
			Mouse.OverrideCursor = null;
		}

		private void DataGridRow_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Mouse.OverrideCursor = null;
		}
	}
}
