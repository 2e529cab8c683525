/*
 * Lists Win32 window style bits meant to be combined with bitwise OR, plus two GetWindowLong index
 * values.
 */
namespace RealPresenceDesktop.Utilities
{
    public enum WindowStyles : int
    {
        WS_BORDER = 0x00800000, 
        WS_CAPTION = 0x00C00000,
         WS_CHILD = 0x40000000,
        /// <summary>
        /// Several names share one value: WS_CHILDWINDOW equals WS_CHILD, WS_ICONIC equals
        /// WS_MINIMIZE, WS_TILED equals WS_OVERLAPPED, and WS_SIZEBOX equals WS_THICKFRAME.
        /// WS_GROUP and WS_TABSTOP also equal WS_MINIMIZEBOX and WS_MAXIMIZEBOX.
        /// </summary>
        WS_CHILDWINDOW = 0x40000000,
         WS_CLIPCHILDREN = 0x02000000,
         WS_CLIPSIBLINGS = 0x04000000,
         WS_DISABLED = 0x08000000,
         WS_DLGFRAME = 0x00400000,
         WS_GROUP = 0x00020000,
         WS_HSCROLL = 0x00100000,
         WS_ICONIC = 0x20000000,
         WS_MAXIMIZE = 0x01000000,
         WS_MAXIMIZEBOX = 0x00010000,
         WS_MINIMIZE = 0x20000000,
         WS_MINIMIZEBOX = 0x00020000,
         WS_OVERLAPPED = 0x00000000,

         /// <summary>
         /// This is 0x00C00000 | 0x00080000 | 0x00040000 | 0x00020000 | 0x00010000, which gives
         /// 0x00CF0000; an enum member may refer to members declared after it.
         /// </summary>
         WS_OVERLAPPEDWINDOW = WS_OVERLAPPED | WS_CAPTION | WS_SYSMENU |WS_THICKFRAME |WS_MINIMIZEBOX |WS_MAXIMIZEBOX,
         /// <summary>
         /// unchecked is needed because 0x80000000 exceeds int.MaxValue, so the stored value is
         /// negative.
         /// </summary>
         WS_POPUP = unchecked((int)0x80000000),

         WS_POPUPWINDOW = WS_POPUP | WS_BORDER | WS_SYSMENU,
         WS_SIZEBOX = 0x00040000,
         WS_SYSMENU = 0x00080000,
         WS_TABSTOP = 0x00010000,
         WS_THICKFRAME = 0x00040000,
         WS_TILED = 0x00000000,
         WS_TILEDWINDOW = (WS_OVERLAPPED |

WS_CAPTION |

WS_SYSMENU |

WS_THICKFRAME |

WS_MINIMIZEBOX |

WS_MAXIMIZEBOX),

         /// <summary>
         /// WS_EX_TOOLWINDOW is an extended style, read and written through GWL_EXSTYLE rather than
         /// GWL_STYLE.
         /// </summary>
         WS_EX_TOOLWINDOW = 0x00000080,
        WS_VISIBLE = 0x10000000,
         WS_VSCROLL = 0x00200000,


        GWL_STYLE = -16,
        GWL_EXSTYLE = -20
    }
}
