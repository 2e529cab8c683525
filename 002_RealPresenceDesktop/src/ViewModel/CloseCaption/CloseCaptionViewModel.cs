/*
 * Turns caption text pushed by the close-caption engine into a short rolling list of display
 * lines, and decides when that list is shown or cleared. Each caption is wrapped into pieces of at
 * most 32 characters and queued. Pieces move into CCTextList either at once or on a 2-second
 * consume timer, and the list is capped at four lines. A 9-second hide timer clears the list,
 * raises CCTextClearEvent and hides captions once the queue has drained. CcVisibility turns true
 * only when the close-caption setting is enabled and the list holds non-blank text.
 */
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.Setting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows.Threading;

namespace RealPresenceDesktop.ViewModel.CloseCaption
{
    public class CloseCaptionViewModel : ViewModelBase
    {
        /// <summary>
        /// Source of caption text; the constructor subscribes to its
        /// CloseCaptionReceivedFromService event.
        /// </summary>
        private CloseCaptionEngine _engine = ServiceEngineFactory.Instance().GetCloseCaptionEngine();
        /// <summary>
        /// Wrapped caption pieces waiting to move into CCTextList; every consumer either enqueues
        /// first or checks Count, since Dequeue on an empty queue throws.
        /// </summary>
        private Queue<String> ccQueue;
        public delegate void CCTextClearEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Backing delegate for CCTextClearEvent; HideCcTick invokes it with a null EventArgs, so
        /// handlers must not read e.
        /// </summary>
        private CCTextClearEventHandler _ccTextClearEvent;
        public event CCTextClearEventHandler CCTextClearEvent
        {
            add
            {
                _ccTextClearEvent += value;
            }

            remove
            {
                _ccTextClearEvent -= value;
            }
        }
        /// <summary>
        /// Consume timer period: while a backlog exists, one queued line enters the list every 2
        /// seconds.
        /// </summary>
        private TimeSpan ConsumeCcTimeSpan = new TimeSpan(0, 0, 2); //  0 hour 0 minute 2 second
        /// <summary>
        /// Idle time after the latest displayed line before HideCcTick clears the list, provided
        /// the queue is empty by then.
        /// </summary>
        private TimeSpan HideCcTimeSpan = new TimeSpan(0, 0, 9); //  0 hour 0 minute 9 second
        private DispatcherTimer timerForConsumeCC;
        private DispatcherTimer timerForHideCC;
        /// <summary>
        /// One-shot window opened on the first line of a burst; TimerForFirstCC_Tick stops it after
        /// 2 seconds, and while it runs startConsumeCCTask leaves new lines to the consume timer
        /// instead of adding them at once.
        /// </summary>
        private DispatcherTimer timerForFirstCC;
        /// <summary>
        /// True until the first line of a burst is shown; set back to true only when HideCcTick
        /// clears the list.
        /// </summary>
        private bool isFirstEnter = true;
        private TimeSpan firstCcTimeSpan = new TimeSpan(0, 0, 2); //  0 hour 0 minute 2 second
        private bool _ccVisibility = false;
        /// <summary>
        /// Lines currently displayed, at most four; consumeCC drops the oldest once a fifth is
        /// added.
        /// </summary>
        private ObservableCollection<string> _ccListList = new ObservableCollection<string>();

        /// <summary>
        /// Wires the three timers to their tick handlers without starting them. It then forces
        /// visibility off through the global-setting path, which sets CcVisibility false without
        /// looking at list content.
        /// </summary>
        public  CloseCaptionViewModel()
        {
            LogManager.Debug("CloseCaptionSettingsViewModel::start!");
            _engine.CloseCaptionReceivedFromService += OnCloseCaptionReceivedFromService;
            ccQueue = new Queue<string>();
            timerForConsumeCC = new DispatcherTimer();
            timerForConsumeCC.Interval = ConsumeCcTimeSpan;
            timerForConsumeCC.Tick += ConsumeCcTick;

            timerForHideCC = new DispatcherTimer();
            timerForHideCC.Interval = HideCcTimeSpan;
            timerForHideCC.Tick += HideCcTick;
            timerForFirstCC = new DispatcherTimer();
            timerForFirstCC.Interval = firstCcTimeSpan;
            timerForFirstCC.Tick += TimerForFirstCC_Tick;

            AdvanceSettingsViewModel.GetCloseCaptionSettingsViewModel().SettingChangesEvent += CloseCaptionViewModel_SettingChangesEvent;
            switchCcVisibility(false,true);
        }

        /// <summary>
        /// Enabling the setting shows captions only if the list already holds non-blank text;
        /// disabling hides them regardless of content.
        /// </summary>
        private void CloseCaptionViewModel_SettingChangesEvent(object o, bool isEnabled)
        {
            switchCcVisibility(isEnabled, true);
        }
        /// <summary>
        /// Each non-blank wrapped piece goes through startConsumeCCTask one at a time. A long
        /// caption can therefore fill the list to three lines at once and leave the rest queued for
        /// the consume timer. A null CCText throws inside WordWrap when its Length is read.
        /// </summary>
        private void OnCloseCaptionReceivedFromService(object sender, RealPresenceDesktop.ServiceEngine.CloseCaptionEventArgs e)
        {
            List<string> ccString = WordWrap(e.CCText, 32);
            //split string with Wordwrap
            foreach (string cc in ccString)
            {
                    if (cc.Trim().Length > 0)
                    {
                        ccQueue.Enqueue(cc);
                        startConsumeCCTask();                        
                    }
            }

        }
            
        public bool CcVisibility
        {
            get
            {
                return _ccVisibility;
            }
            set
            {
                // PropertyChanged and NotifyCloseCaptionChanged run only when the value actually
                // changes.
                if (value != _ccVisibility)
                {
                    _ccVisibility = value;
                    OnPropertyChanged("CcVisibility");
                    NotifyCloseCaptionChanged();
                }
            }
        }
        public ObservableCollection<string> CCTextList
        {
            get
            {
                return _ccListList;
            }
            // Unlike CcVisibility, this setter raises PropertyChanged even when the same
            // collection is assigned again.
            set
            {
                    _ccListList = value;
                    OnPropertyChanged("CCTextList");
                    NotifyCloseCaptionChanged();
            }
        }

        private void NotifyCloseCaptionChanged()
        {
        }

        /// <summary>
        /// Stopping here makes timerForFirstCC a single 2-second window whose IsEnabled state
        /// startConsumeCCTask reads.
        /// </summary>
        private void TimerForFirstCC_Tick(object sender, EventArgs e)
        {
            timerForFirstCC.Stop();
        }

        /// <summary>
        /// Called once per enqueued piece, so the queue holds at least that piece on entry. Below
        /// three shown lines, the piece goes straight into the list and the 9-second hide count
        /// restarts. At three or more, a pending hide is cancelled and the line is taken at once or
        /// left to the consume timer. For example, pieces 1 to 3 of a burst appear immediately, and
        /// piece 4 waits up to 2 seconds while the first window is open.
        /// </summary>
        private void startConsumeCCTask()
        {
            // startConsumeCCTask Method will be invoked when new CC string is received
            if (CCTextList.Count >= 3)
            {
                if (timerForHideCC.IsEnabled)
                {
                    //when received string too frequently, the speed of consuming string 
                    //cannot meet receiving string speed and hide task need to be stopped 
                    timerForHideCC.Stop();

                    // The early return skips the visibility update below; the consume timer adds
                    // this line on its next tick.
                    if (timerForFirstCC.IsEnabled)
                    {
                        timerForConsumeCC.Start();
                        return;
                    }
                    else
                    {
                        consumeCC();
                    }
                }

                // Reached both after an immediate consume and when no hide was pending, so any
                // backlog keeps draining at one line per 2 seconds.
                timerForConsumeCC.Start();
            }
            else
            {
                if (isFirstEnter)
                {
                    isFirstEnter = false;
                    timerForFirstCC.Start();
                }
                CCTextList.Add(ccQueue.Dequeue());
                // Stop then Start restarts the 9-second countdown from zero, so the list stays up
                // for 9 seconds after the latest line.
                timerForHideCC.Stop();
                timerForHideCC.Start();
            }
            // Only turns captions on: it shows them when the setting is enabled and the list has
            // non-blank text, and never hides them.
            switchCcVisibility(true, false);
        }

        /// <summary>
        /// Each tick moves one queued line into the list and cancels any pending hide. Once the
        /// queue is empty it stops itself and starts the 9-second hide countdown.
        /// </summary>
        private void ConsumeCcTick(object sender, EventArgs e)
        {
            //consume content for ListForCc from queue
            if (ccQueue.Count > 0)
            {
                timerForHideCC.Stop();
                consumeCC();
            }
            else//if all core process is finished, startHideCCTask() need to be invoked
            {
                timerForHideCC.Stop();     
                timerForHideCC.Start();
                timerForConsumeCC.Stop();
                
            }
        }
        /// <summary>
        /// Clears only when nothing is queued; otherwise it hands control back to the consume timer
        /// and stops itself, so captions are not cleared while lines are still waiting.
        /// </summary>
        private void HideCcTick(object sender, EventArgs e)
        {
            //start to hide CC first
            if (ccQueue.Count == 0)
            {
                // The clear is posted to the application dispatcher and runs after this tick
                // returns. Emptying the list before switchCcVisibility lets the non-global path
                // see an empty list and hide.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                
                (Action)delegate
                {
                     CCTextList.Clear();
                        if (_ccTextClearEvent != null)
                        {
                            _ccTextClearEvent(this,null);
                        }
                        switchCcVisibility(false,false);
                        // Resetting isFirstEnter lets the next caption open a new first-caption
                        // window.
                        isFirstEnter = true;
                        timerForHideCC.Stop();
                }
                
                );
            }
            else //when queue is not empty, consume queue again
            {
                timerForConsumeCC.Start();
                timerForHideCC.Stop();
            }
        }

        /// <summary>
        /// Callers must ensure the queue is non-empty. Adding before trimming means the list
        /// briefly holds five items: with four lines shown, the new line makes five and index 0,
        /// the oldest, is removed.
        /// </summary>
        private void consumeCC()
        {
            //consume content for ListForCc from queue
            CCTextList.Add(ccQueue.Dequeue());

            if (CCTextList.Count > 4)
            {
                CCTextList.RemoveAt(0);

            }
        }

        /// <summary>
        /// Visibility true can only show, never hide, and needs both the setting enabled and at
        /// least one non-blank line. Visibility false with isGlobalSetting hides unconditionally;
        /// without it, captions hide only if the list is empty or every line is blank after Trim.
        /// </summary>
        private void switchCcVisibility(bool visibility, bool isGlobalSetting = false)
        {
            if (visibility)
            {
                if (AdvanceSettingsViewModel.GetCloseCaptionSettingsViewModel().EnableCloseCaption)
                {
                    if (CCTextList.Count > 0)
                    {
                        bool isAnyContentExist = false;
                        for (int i = 0; i < CCTextList.Count; i++)
                        {
                            if (CCTextList[i].Trim().Length > 0)
                            {
                                isAnyContentExist = true;
                                break;
                            }
                        }
                        if (isAnyContentExist)
                        {
                            CcVisibility = true;
                        }

                    }
                }
            }
            else{
                if (!isGlobalSetting)
                {
                    bool isAllContentIsEmpty = false;
                    if (CCTextList.Count == 0)
                    {
                        //if list is empty, visibility can be false
                        isAllContentIsEmpty = true;

                    }
                    else
                    {

                        // The loop ends with true only if every line is blank; the first non-blank
                        // line sets false and breaks, leaving captions shown.
                        for (int i = 0; i < CCTextList.Count; i++)
                        {
                            if (CCTextList[i].Trim().Length == 0)
                            {
                                //if all contents are empty, visibility can be false
                                isAllContentIsEmpty = true;
                            }
                            else
                            {
                                //if any content is not empty,visibility need to be true
                                isAllContentIsEmpty = false;
                                break;
                            }
                        }
                    }
                    if (isAllContentIsEmpty)
                    {
                        //turn off CC visibility
                        CcVisibility = false;
                    }
                }
                else
                {
                    //turn off CC visibility
                    CcVisibility = false;
                }
            }
        }

        /// <summary>
        /// Splits on "\r\n" first, then breaks each line into pieces of at most width characters,
        /// preferring the last whitespace within the limit. Whitespace after each break is skipped,
        /// and empty lines yield no pieces. A width below 1 returns the whole string as one item.
        /// With width 8, "hello world foo" gives "hello", "world", "foo".
        /// </summary>
        public static List<string> WordWrap(string fullString, int width)
        {
            const string LineSplitter = "\r\n";
            List<string> ccStringList = new List<string>();
            int startIndex, nextIndex;

            var sb = new StringBuilder();

            if (width < 1)
            {
                ccStringList.Add(fullString);
                return ccStringList;
            }

            // For each new line…
            for (startIndex = 0; startIndex < fullString.Length; startIndex = nextIndex)
            {
                //Find index of LineSplitter("\r\n" by default)
                int lineIndex = fullString.IndexOf(LineSplitter, startIndex);

                if (lineIndex == -1)//if there is no LindSplitter("\r\n" by default) in string
                {
                    // With no further separator the line runs to the end of the string, and
                    // nextIndex equal to Length ends the outer loop after this line.
                    nextIndex = lineIndex = fullString.Length;
                }
                else//if there is lineIndex(LineSplitter) in string
                {
                    // Skips the two separator characters so the next line starts after them.
                    nextIndex = lineIndex + LineSplitter.Length;
                }

                if (lineIndex > startIndex) // if LineSplitter index value is greater than start index value
                {
                    do
                    {
                        int length = lineIndex - startIndex; // set test range

                        // Only lines longer than width are broken. BreakLine then reads within
                        // bounds, because at least width+1 characters remain before lineIndex.
                        if (length > width)
                        {
                            length = BreakLine(fullString, startIndex, width);
                        }

                        sb.Append(fullString, startIndex, length);
                        sb.Append(LineSplitter);
                        ccStringList.Add(fullString.Substring(startIndex, length));
                        startIndex += length;
                        // Drops whitespace at the break so the next piece does not start with it.
                        // This also advances past a range where BreakLine returned 0; the empty
                        // piece that produces is discarded by the caller's Trim check.
                        while (startIndex < lineIndex && char.IsWhiteSpace(fullString[startIndex]))
                        {
                            startIndex += 1;

                        }
                        
                    } while (lineIndex > startIndex); 
                }
                else{// if LineSplitter index value is equal or smaller than start index value
                    sb.Append(LineSplitter);
                }
            }
            return ccStringList;
        }

        /// <param name="text">String that should be partially wrapped</param>
        /// <param name="pos">Start index of the substring</param>
        /// <param name="max">Maximum number of characters to include in substring</param>
        public static int BreakLine(string text, int pos, int max)
        {
            //test from max value 
            int i = max - 1;

            // Scans backwards from the last allowed character, pos + max - 1, for whitespace. For
            // "hello world" with pos 0 and max 8, i goes 7, 6 and stops at 5, the space. It then
            // steps back over the space to 4 and returns 5, the length of "hello".
            while (i >= 0 && !char.IsWhiteSpace(text[pos + i]))
            {
                //check from max value to start index and search 'white space'
                i -= 1;
            }

            // No whitespace within the limit, so the word is cut hard at max characters.
            if (i < 0)
            {
                return max;  // no space was found
            }

            // Trailing whitespace before the break is excluded from the piece; if everything from
            // pos up to the break is whitespace, the result is 0.
            while (i >= 0 && char.IsWhiteSpace(text[pos + i]))
            {
                i -= 1;
            }
            return i + 1;
        }
    }
}
