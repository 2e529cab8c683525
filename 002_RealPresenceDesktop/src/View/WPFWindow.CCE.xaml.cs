/*
 * Turns pair-status events from the CCE manager into window changes: two toolbars are shown or
 * collapsed, and the sidebar panels, nav bar, web view and camera are toggled. The top pair bar
 * (grid row 0) and the bottom meeting bar (grid row 2) are each created once, on first need, and
 * kept in fields that later status handlers reuse. Each bar's IsVisibleChanged handler grows or
 * shrinks a non-maximized window by that bar's height, then recomputes the width so the video area
 * stays 16:9. Bar heights depend on DPI: below 110 the 96-DPI sizes apply, otherwise smaller ones.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using RealPresenceDesktop.Model.Startup;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewCommands;
using RealPresenceDesktop.View.RPWS;
using Microsoft.Win32;
using System.Windows.Threading;
using RealPresenceDesktop.View.Statusbar;
using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.View.CCE;
using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.View.Setting;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace RealPresenceDesktop.View
{
    public partial class WPFWindow
    {
        #region Public Members

        /// <summary>
        /// Sequential layout keeps the four ints in declared order, left, top, right, bottom, so
        /// the struct can be marshalled to native code that expects that field order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;  //最左坐标    
            public int Top; //最上坐标    
            public int Right; //最右坐标    
            public int Bottom; //最下坐标    
        }

        public delegate void StartUpStatusEventHandler(string input);

        /// <summary>
        /// Derives the window width from the current height so the content area keeps a 16:9 ratio.
        /// Borders, the meeting toolbar (when present and visible) and a visible nav bar (a fixed
        /// 65) are taken off the height first, and the borders are added back to the width
        /// afterwards. Example at 96 DPI with both bars visible, ActualHeight 800 and 8-unit
        /// borders: (800-8-8-65-65)=654, 654*16/9≈1162.7, plus 16 gives ≈1178.7. SIDEBAR_WIDTH is
        /// added after the ratio step, so the sidebar does not change the video proportions.
        /// </summary>
        public double CalculateWindowWith(bool showSideBar)
        {
            double tWith = 0;
            Thickness tSysThickness = ViewUtils.WindowBorderThickness();
            if (talkingtoolbar != null && talkingtoolbar.Visibility == Visibility.Visible)
            {
                tWith = (this.ActualHeight - tSysThickness.Top - tSysThickness.Bottom - TALKINGTOOLBAR_HEIGHT -
                        (navBar.Visibility == Visibility.Visible ? 65 : 0)) * 16d / 9d +
                        tSysThickness.Left + tSysThickness.Right;
            }
            else
            {
                tWith = (this.ActualHeight - tSysThickness.Top - tSysThickness.Bottom -
                        (navBar.Visibility == Visibility.Visible ? 65 : 0)) * 16d / 9d +
                        tSysThickness.Left + tSysThickness.Right;
            }
            // add sidebar with
            if (showSideBar)
                tWith = tWith + SIDEBAR_WIDTH; 
           return tWith;
        }

        /// <summary>
        /// 65 below 110 DPI, else 52, which is 65/1.25; it is used both for the meeting bar's
        /// Height and for the deduction in CalculateWindowWith.
        /// </summary>
        private int TALKINGTOOLBAR_HEIGHT
        {
            get
            {
                int height;
                if (ViewUtils.CurrentDPI < 110d)
                {
                    height = 65;
                }
                else
                {
                    height = 52;
                }

                return height;
            }
        }

        /// <summary>
        /// Gives the same values as TALKINGTOOLBAR_HEIGHT, so the amount added to or taken from the
        /// window matches the Height the meeting bar was created with.
        /// </summary>
        private int CCE_PAIR_BOTTOM_BAR_HEIGHT
        {
            get
            {
                int height;
                if (ViewUtils.CurrentDPI < 110d)
                {
                    height = 65;
                }
                else
                {
                    height = 52;
                }
                return height;
            }
        }

        /// <summary>
        /// Above 110 DPI the 96-DPI value is divided by 1.25 and truncated by the int cast, e.g. a
        /// base of 51 gives 40.8, which becomes 40.
        /// </summary>
        private int CCE_PAIR_TOP_BAR_HEIGHT
        {
            get
            {
                int height;
                if (ViewUtils.CurrentDPI < 110d)
                {
                    height = _CCE_PAIR_TOP_BAR_HEIGHT_96DPI;
                }
                else
                {
                    height = (int)(_CCE_PAIR_TOP_BAR_HEIGHT_96DPI / 1.25);
                }
                return height;
            }
        }

        /// <summary>
        /// JOINED needs no change here, because JOINING has already set up both bars. Exceptions
        /// are logged and swallowed so that a failing response does not propagate back to whoever
        /// raised the event.
        /// </summary>
        private void CCEManager_CCEPairStatusChanged(object sender, CCEPairStatusChangedEventArgs e)
        {
            
            try
            {
                switch (e.CCEPairStatus)
                {
                    case CCE_PAIR_STATUS.UNPAIRED:
                        ResponseForUnpaired();
                        break;          
                    case CCE_PAIR_STATUS.PAIRING:
                        ResponseForPairing();
                        break;
                    case CCE_PAIR_STATUS.PAIRED:
                        ResponseForPaired();
                        break;
                    case CCE_PAIR_STATUS.JOINING:
                        ResponseForJoining();
                        break;
                    case CCE_PAIR_STATUS.JOINED:
                        break;
                    case CCE_PAIR_STATUS.UNJOINING:
                        ResponseForUnjoining();
                        break;
                    case CCE_PAIR_STATUS.UNPAIRING:
                        ResponseForUnpairing();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }
        }

        /// <summary>
        /// Runs its body only while the field is null, so later calls just reuse the same bar. The
        /// handler is attached before the bar is added to the grid, so the bar's first IsVisible
        /// change, when it enters a shown window, also resizes the window.
        /// </summary>
        private void CreateCCEPairToolbar()
        {
            if (ccePairTopToolbar == null)
            {
                LogManager.Debug("Performance detect------enter create ccePairTopToolbar, should do just one time");
                ccePairTopToolbar = new CCEPairTopToolbar();
                ccePairTopToolbar.VerticalAlignment = VerticalAlignment.Stretch;
                ccePairTopToolbar.HorizontalAlignment = HorizontalAlignment.Stretch;
                ccePairTopToolbar.Height = (double)CCE_PAIR_TOP_BAR_HEIGHT;
                ccePairTopToolbar.IsVisibleChanged += new DependencyPropertyChangedEventHandler(ccePairTopToolbar_IsVisibleChanged);
                rootLayoutGrid.Children.Add(ccePairTopToolbar);
                Grid.SetRow(ccePairTopToolbar, 0);
                Grid.SetColumnSpan(ccePairTopToolbar, 2);
                ccePairTopToolbar.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Creates the bottom meeting bar once, with the same pattern as the top bar; it spans both
        /// columns of row 2 and is sized by TALKINGTOOLBAR_HEIGHT.
        /// </summary>
        private void CreateCCEMeetingToolbar()
        {
            if (cceMeetingToolbar == null)
            {
                LogManager.Debug("Performance detect------enter create ccePairToolbar, should do just one time");
                cceMeetingToolbar = new CCEMeetingToolbar();
                cceMeetingToolbar.VerticalAlignment = VerticalAlignment.Stretch;
                cceMeetingToolbar.HorizontalAlignment = HorizontalAlignment.Stretch;
                cceMeetingToolbar.Height = (double)TALKINGTOOLBAR_HEIGHT;
                rootLayoutGrid.Children.Add(cceMeetingToolbar);
                cceMeetingToolbar.IsVisibleChanged += new DependencyPropertyChangedEventHandler(cceMeetingToolbar_IsVisibleChanged);
                Grid.SetRow(cceMeetingToolbar, 2);
                Grid.SetColumnSpan(cceMeetingToolbar, 2);
                cceMeetingToolbar.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// When Visibility is Visible, the old and new IsVisible values decide the direction: false
        /// to true adds the bar height, true to false removes it. IsVisible can drop while
        /// Visibility stays Visible, for example when the window hides. When Visibility is not
        /// Visible, every event shrinks the window. Example: at ActualHeight 500 with MinHeight
        /// 480, removing 65 gives 435, which is clamped to 480. Maximized windows are left alone.
        /// </summary>
        private void cceMeetingToolbar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (cceMeetingToolbar.Visibility == Visibility.Visible)
            {
                if (this.WindowState != WindowState.Maximized)
                {
                    Thickness sysThickness = ViewUtils.WindowBorderThickness();
                    if (((bool)e.OldValue == false) && ((bool)e.NewValue == true))
                    {
                        this.Height = this.ActualHeight + CCE_PAIR_BOTTOM_BAR_HEIGHT;
                    }
                    else if (((bool)e.OldValue == true) && ((bool)e.NewValue == false))
                    {
                        this.Height = this.ActualHeight - CCE_PAIR_BOTTOM_BAR_HEIGHT;
                        if (this.Height < this.MinHeight)
                        {
                            this.Height = this.MinHeight;
                        }
                    }
                    // Width follows the new height so the 16:9 ratio from CalculateWindowWith
                    // holds, and the sidebar width is included only while it is shown.
                    this.Width = CalculateWindowWith(siderBar.Visibility == Visibility.Visible);
                }
            }
            else
            {
                if (this.WindowState != WindowState.Maximized)
                {
                    Thickness sysThickness = ViewUtils.WindowBorderThickness();
                    this.Height = this.ActualHeight - CCE_PAIR_BOTTOM_BAR_HEIGHT;
                    if (this.Height < this.MinHeight)
                    {
                        this.Height = this.MinHeight;
                    }
                    this.Width = CalculateWindowWith(siderBar.Visibility == Visibility.Visible);
                }
            }
        }
      
        /// <summary>
        /// Mirrors the meeting-bar handler, but uses the top bar's DPI-dependent height for each
        /// grow and shrink.
        /// </summary>
        private void ccePairTopToolbar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ccePairTopToolbar.Visibility == Visibility.Visible)
            {
                if (this.WindowState != WindowState.Maximized)
                {
                    Thickness sysThickness = ViewUtils.WindowBorderThickness();
                    if (((bool)e.OldValue == false) && ((bool)e.NewValue == true))
                    {
                        this.Height = this.ActualHeight + CCE_PAIR_TOP_BAR_HEIGHT;
                    }
                    else if (((bool)e.OldValue == true) && ((bool)e.NewValue == false))
                    {
                        this.Height = this.ActualHeight - CCE_PAIR_TOP_BAR_HEIGHT;
                        if (this.Height < this.MinHeight)
                        {
                            this.Height = this.MinHeight;
                        }
                    }
                    this.Width = CalculateWindowWith(siderBar.Visibility == Visibility.Visible);
                }
            }
            else
            {
                if (this.WindowState != WindowState.Maximized)
                {
                    Thickness sysThickness = ViewUtils.WindowBorderThickness();
                    this.Height = this.ActualHeight - CCE_PAIR_TOP_BAR_HEIGHT;
                    if (this.Height < this.MinHeight)
                    {
                        this.Height = this.MinHeight;
                    }
                    this.Width = CalculateWindowWith(siderBar.Visibility == Visibility.Visible);
                }
            }
        }

        private void ResponseForJoining()
        {
            // Either toolbar may not exist yet, when the status moved on before PAIRED was handled.
            CreateCCEPairToolbar();
            CreateCCEMeetingToolbar();
            cceMeetingToolbar.Visibility = Visibility.Visible;
            //ccePairToolbar Should not be collapsed ,both toolbars should be visible in unwhitelisted scenario
            ccePairTopToolbar.Visibility = Visibility.Visible;
   
            // During a join the sidebar is hidden, leaving the width to the meeting view and the
            // two bars.
            ViewUtils.ShowSidebar(false);
        }

        private void ResponseForPaired()
        {
            // Re-reads the manager's current status, so a PAIRED event that arrives after the
            // status has moved on changes nothing.
            if (ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.PAIRED)
            {
                CreateCCEPairToolbar();
                if (ccePairTopToolbar != null)
                {
                    ccePairTopToolbar.Visibility = Visibility.Visible;
                }

                if (cceMeetingToolbar != null)
                {
                    cceMeetingToolbar.Visibility = Visibility.Collapsed;
                }

                // While paired, the user's own status is hidden in the main panel and the
                // background replaces the web view.
                siderBar.MainPanel.ViewModel.MyStatusVisibility = Visibility.Collapsed;
                ViewUtils.ShowCCEWebView(false);
                cceBackground.Visibility = Visibility.Visible;
                ViewUtils.ShowPanelInSideBar("MainPanel", true);
            }
        }
        private void ResponseForPairing()
        {
            // Compact mode is left before pairing, and the view model's IsWindowCompact is synced
            // so the main panel matches the window.
            if (IsCompact)
            {
                UnCompactWPFWindow();
                IsCompact = false;
                siderBar.MainPanel.ViewModel.IsWindowCompact = IsCompact;
            }
            // The local camera is stopped and the nav bar hidden while pairing is in progress.
            StopCamera();
            ViewUtils.ShowNavBar(false, false);
        }

        private void ResponseForUnpairing()
        {
            // Null checks are needed because unpairing can arrive before any bar has been created.
            if (ccePairTopToolbar != null)
            {
                ccePairTopToolbar.Visibility = Visibility.Collapsed;
            }
            if (cceMeetingToolbar != null)
            {
                cceMeetingToolbar.Visibility = Visibility.Collapsed;
            }

            ViewUtils.ShowCCEWebView(false);
            ViewUtils.ShowPanelInSideBar("MainPanel", true);
            // Undoes the MyStatusVisibility collapse made in ResponseForPaired.
            ViewUtils.WPFWindow().siderBar.MainPanel.ViewModel.MyStatusVisibility = Visibility.Visible;
        }

        private void ResponseForUnpaired()
        {
            if (ccePairTopToolbar != null)
            {
                ccePairTopToolbar.Visibility = Visibility.Collapsed;
            }
            if (cceMeetingToolbar != null)
            {
                cceMeetingToolbar.Visibility = Visibility.Collapsed;
            }

            // The nav bar is restored only when the manager reports CCE as enabled.
            if (ModuleContext.Instance.CCEManager.IsCCEEnable())
            {
                ViewUtils.ShowNavBar(true, true);
            }
            // Window bounds are reset after the bars collapse, because their resize handlers
            // shrink only a non-maximized window.
            setWindowBounds();
            // When CCE hangs up, join RPWS call again
            if (joinRPWSCallAfterHangUp && App.CallCommand != null)
            {
                CheckUpgradeAndParseConfiguration(true);
                
            }
        }

        /// <summary>
        /// Dereferences both bars without null checks, so both must already exist. It returns to
        /// the paired layout, with the top bar shown, the meeting bar collapsed and the main panel
        /// in the sidebar.
        /// </summary>
        public void ResponseForUnjoining()
        {
            cceMeetingToolbar.Visibility = Visibility.Collapsed;
            ccePairTopToolbar.Visibility = Visibility.Visible;
            ViewUtils.ShowCCEWebView(false);
            ViewUtils.ShowPanelInSideBar("MainPanel", true);
        }

        #endregion
    }
}
