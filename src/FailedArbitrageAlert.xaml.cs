/*
 * Shows a dialog listing failed arbitrages, with one "Sure" command that closes it. The list
 * constructor copies the given entries into an observable collection for binding. Running Sure
 * sets DialogResult to true and closes the window.
 */
namespace ETFArbitragingWindow {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Input;
    
    using Cubic.Wizard;
    using CRootGUI.Common.Commands;
    using CRootGUI.Common.Helpers;
    using ETFArbitragingWindow.Model;
    
    /// <summary>
    /// FailedArbitrageAlert.xaml 的交互逻辑
    /// </summary>
    public class FailedArbitrageAlert : WindowBase {
        
        // -- members
        
        private ObservableCollection<FailedArbitrageInfo> _failedArbitrages;
        private ICommand _sure;
        #region properties
        
        /// <summary>
        /// Raises a change notification only when a different collection reference is assigned, so
        /// setting the same instance again is ignored.
        /// </summary>
        public ObservableCollection<FailedArbitrageInfo> FailedArbitrages {
            get {
                return this._failedArbitrages;
            }
            set {
                if (this._failedArbitrages == value) {
                    return;
                }
                this._failedArbitrages = value;
                this.OnPropertyChanged("FailedArbitrages");
            }
        }
        
        /// <summary>
        /// Like FailedArbitrages, it notifies only when the reference changes.
        /// </summary>
        public ICommand Sure {
            get {
                return this._sure;
            }
            set {
                if (this._sure == value) {
                    return;
                }
                this._sure = value;
                this.OnPropertyChanged("Sure");
            }
        }
        #endregion
        
        #region interfaces
        
        public FailedArbitrageAlert() 
        {
            // The XAML is loaded before Sure is assigned, and Sure notifies through
            // OnPropertyChanged, so bindings declared in the markup pick up the command.
            Application.LoadComponent(this, XamlHelper.GetRelativeUri("FailedArbitrageAlert.xaml", UriKind.Relative));
            this.Sure =
                new DelegateCommand(
                    () => 
                        {
                            // DialogResult is set before Close so the caller that opened the
                            // dialog gets true back.
                            this.DialogResult = true;
                            this.Close();
                        }
                    );
        }
        
        public FailedArbitrageAlert(List<FailedArbitrageInfo> failedArbitrages) : 
                this() {
            // Copies the list into a new collection, so later changes to the caller's list are not
            // shown. A null list makes the ObservableCollection constructor throw.
            this.FailedArbitrages = new ObservableCollection<FailedArbitrageInfo>(failedArbitrages);
        }
        #endregion
    }
}
