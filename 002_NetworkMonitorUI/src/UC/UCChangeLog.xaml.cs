/*
 * A WPF user control that shows change-log text read from a file, with foreground and background
 * brushes that raise change notifications when set. Until LoadChangeLog is called, the control
 * keeps its default placeholder text.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NetworkMonitor.UI.UC {
	/// <summary>
	/// Interaction logic for UCChangeLog.xaml
	/// </summary>
	public partial class UCChangeLog : UserControl, INotifyPropertyChanged {
        /// <summary>
        /// A relative path, so it is resolved against the process's current directory.
        /// </summary>
        public string ChangeLogFile { get; set; } = @"./docs/Changelog.txt";
        /// <summary>
        /// This plain auto-property raises no notification when set; LoadChangeLog raises one
        /// itself after it assigns the text.
        /// </summary>
        public string ChangeLogContent { get; set; } = "Change Log...";
        private Brush textForeColor = Brushes.Yellow;
        private Brush textBackColor = Brushes.Blue;

        public Brush TextForeColor {
            get { return textForeColor; }
            set { 
                textForeColor = value;
                OnPropertyChanged();
            }
        }
        public Brush TextBackColor {
            get { return textBackColor; }
            set {
                textBackColor = value;
                OnPropertyChanged();
            }
        }
        public UCChangeLog() {
            InitializeComponent();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        public bool LoadChangeLog() {
            // Change Log
            try {
                ChangeLogContent = File.ReadAllText(ChangeLogFile);
            } catch (Exception) {

                // Any failure to read the file, whatever its cause, is replaced by this message.
                ChangeLogContent = "Oops! Could not read ChangeLog file";
            }
            // The TextBox is filled directly here, with the log or the failure message.
            TextBlockContent.Text = ChangeLogContent;
            OnPropertyChanged(nameof(ChangeLogContent));
            // True is returned whether the file was read or not.
            return true;
        }
        
    }
}
