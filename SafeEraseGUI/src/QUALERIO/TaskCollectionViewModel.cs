/*
 * Builds the grouped list shown for the tasks marked for execution: one Task entry per task,
 * holding Item lines for its target disks, regions, paths or file counts. The Tasks collection is
 * registered with _syncLock so that bindings see changes made from other threads, and each
 * addition to it is done on the UI thread through the dispatcher while holding that lock.
 * ToggleTask flips a group's IsCollapsed, which raises PropertyChanged for bound views;
 * Item.IsShown does the same for single lines.
 */
using FunctionNano;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace QUALERIO {
	internal class TaskCollectionViewModel : INotifyPropertyChanged {
		#region Members
		/// <summary>
		/// Shared by the outer collection and by every Task.Items list, since Task.AddData takes
		/// the same lock.
		/// </summary>
		private static object _syncLock = new object();
		#endregion

		#region Properties
		public ObservableCollection<Task> Tasks { get; set; }
		public System.Windows.Input.ICommand ToggleTask { get; set; }
		#endregion

		#region Constructor
		public TaskCollectionViewModel() {
			Tasks = new ObservableCollection<Task>();

			// A null parameter is ignored, so the command does nothing when no group is passed to
			// it.
			ToggleTask = new RelayCommand<Task>(
				task => {
					if (task != null) {
						task.IsCollapsed = !task.IsCollapsed;
					}
				}
			);

			// Register collection synchronization for cross-thread access
			BindingOperations.EnableCollectionSynchronization(Tasks, _syncLock);
		}
		#endregion

		public event PropertyChangedEventHandler? PropertyChanged;

		public void CreateCollections() {
			// Starts from an empty collection on every call, so entries from an earlier call are
			// not carried over; the bound list is told about the new collection. It is made and
			// registered for cross-thread access on the UI thread, where the binding lives.
			Application.Current.Dispatcher.Invoke(() => {
				Tasks = new ObservableCollection<Task>();
				BindingOperations.EnableCollectionSynchronization(Tasks, _syncLock);
			});
			// Raised after the dispatcher call returns, so bindings switch to the new, still empty
			// collection before any entries are added to it.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Tasks)));

			// Each marked task is routed by name or by parent: file deletion lists paths, disk
			// erase and free space wiping list disks and regions, Windows and application cleanup
			// show a file count, and internet cleanup merges programs into groups by name. Tasks
			// matching none of these branches get no entry.
			foreach (var task in TasksToExecute.MarkedForExecution) {
				if (task.Name == DeleteFilesFoldersTask.Instance.Name) {
					Task target = new(task.Name, []);
					foreach (var obj in task.PredefinedAndUserTargetObjects) {
						// Deliver list of objects to target
						target.AddData(new Item() { Path = obj.ObjectPath });
					}

					lock (_syncLock) {
						Application.Current.Dispatcher.Invoke(() => {
							// Add to target viewmodel
							Tasks.Add(target);
						});
					}
				} else if (task.Name == DiskEraseTask.Instance.Name) {
					Task target = new(task.Name, []);
					foreach (var obj in task.PredefinedAndUserTargetObjects) {
						// Deliver list of objects to target
						if (obj.ObjectType == XmlFileSystemObjectType.Disk) {
							target.AddData(new Item() { Path = obj.DiskName });
						} else if (obj.ObjectType == XmlFileSystemObjectType.Region) {
							target.AddData(new Item() { Path = obj.DiskName + ": " + obj.ObjectName });
						}
					}

					lock (_syncLock) {
						Application.Current.Dispatcher.Invoke(() => {
							// Add to target viewmodel
							Tasks.Add(target);
						});
					}
				} else if (task.Name == FreeSpaceWipingTask.Instance.Name) {
					Task target = new(task.Name, []);
					foreach (var obj in task.PredefinedAndUserTargetObjects) {
						// Deliver list of objects to target
						if (obj.ObjectType == XmlFileSystemObjectType.Disk) {
							target.AddData(new Item() { Path = obj.DiskName});
						} else if (obj.ObjectType == XmlFileSystemObjectType.Region) {
							target.AddData(new Item() { Path = obj.DiskName + ": " + obj.ObjectName });
						}
					}

					lock (_syncLock) {
						Application.Current.Dispatcher.Invoke(() => {
							// Add to target viewmodel
							Tasks.Add(target);
						});
					}
				} else if (task.Parent == DeleteWindowsAndAppFilesTask.Instance) {
					if (task is DeleteRecyclerTask) {
						// A recycle bin holding, say, 12 files yields one line made of "12 "
						// followed by the localized files/folders word; an empty bin adds no group
						// at all.
						string[] files = ManagedMethods.ListTrashFiles(false);
						if (files.Length > 0) {
							Task target = new(task.Name, []);
							target.AddData(new Item() { Path = files.Length.ToString() + " " + SafeEraseResources.Strings.FilesFolders });

							if (!Tasks.Contains(target)) {
								lock (_syncLock) {
									Application.Current.Dispatcher.Invoke(() => {
										// Add to target viewmodel
										Tasks.Add(target);
									});
								}
							}
						}
					} else {
						Task target = new(task.Name, []);
						// The line shows how many target objects the task has rather than listing
						// them one by one.
						target.AddData(new Item() { Path = task.PredefinedAndUserTargetObjects.Count().ToString() + " " + SafeEraseResources.Strings.FilesFolders });

						if (!Tasks.Contains(target)) {
							lock (_syncLock) {
								Application.Current.Dispatcher.Invoke(() => {
									// Add to target viewmodel
									Tasks.Add(target);
								});
							}
						}
					}
				} else if (task.Parent == DeleteInternetFilesTask.Instance) {
					// Internet cleanup tasks that share a name are merged: when two programs'
					// tasks carry the same name, the second appends its "ProgramName (N …)" line
					// to the group created by the first instead of making a new one.
					bool found = false;

					Task target = new(task.Name, []);
					foreach (var t in Tasks) {
						if (t.Name == task.Name) {
							t.AddData(new Item() { Path = task.ProgramName + " (" + task.PredefinedAndUserTargetObjects.Count().ToString() + " " + SafeEraseResources.Strings.FilesFolders + ")" });
							found = true;
						}
					}

					if (!found) {
						target.AddData(new Item() { Path = task.ProgramName + " (" + task.PredefinedAndUserTargetObjects.Count().ToString() + " " + SafeEraseResources.Strings.FilesFolders + ")" });
						if (!Tasks.Contains(target)) {
							lock (_syncLock) {
								Application.Current.Dispatcher.Invoke(() => {
									// Add to target viewmodel
									Tasks.Add(target);
								});
							}
						}
					}
				}
			}
		}

		public class Task(string name, ObservableCollection<Item> items) : INotifyPropertyChanged {
			#region Members
			private bool _isCollapsed;
			#endregion

			#region Properties
			public string Name { get; set; } = name;
			public ObservableCollection<Item> Items { get; set; } = items;
			/// <summary>
			/// Set to Items.Count after each AddData call, so items added to Items by other means
			/// are not reflected until the next AddData.
			/// </summary>
			public int Count { get; private set; }
			public bool IsCollapsed {
				get {
					return _isCollapsed;
				}
				set {
					_isCollapsed = value;
					OnPropertyChanged(nameof(IsCollapsed));
				}
			}
			#endregion

			#region Constructor
			#endregion

			#region Methods
			public event PropertyChangedEventHandler? PropertyChanged;

			/// <summary>
			/// Adds the item only if this same item is not already in the list, holding the lock
			/// the collections are registered with.
			/// </summary>
			public void AddData(Item item) {
				lock (TaskCollectionViewModel._syncLock) {
					if (!Items.Contains(item)) {
						Items.Add(item);
					}
				}

				Count = Items.Count;
			}

			protected virtual void OnPropertyChanged(string propertyName) {
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
			#endregion
		}

		public class Item : INotifyPropertyChanged {
			#region Members
			/// <summary>
			/// New lines start out visible.
			/// </summary>
			private bool _isShown = true;
			#endregion

			#region Properties
			public string Path { get; set; }
			public bool IsShown {
				get {
					return _isShown;
				}
				set {
					_isShown = value;
					OnPropertyChanged("IsShown");
				}
			}
			#endregion

			#region Constructor
			#endregion

			#region Methods
			public event PropertyChangedEventHandler? PropertyChanged;

			protected virtual void OnPropertyChanged(string propertyName) {
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
			#endregion
		}
	}
}
