/*
 * Bit flags matching the MSHTML DOCHOSTUIFLAG values a web browser host reports, combined with
 * bitwise OR.
 */
using System;

namespace RealPresenceDesktop.View.SideBarInCall
{
    [Flags]
    public enum HostUIFlags : int
    {
        /// <summary>
        /// Flags only affects ToString and parsing; values combine with |, so NO3DBORDER |
        /// SCROLL_NO gives 12.
        /// </summary>
        DIALOG = 1,
        DISABLE_HELP_MENU = 2,
        NO3DBORDER = 4,
        SCROLL_NO = 8,
        DISABLE_SCRIPT_INACTIVE = 0x10,
        OPENNEWWIN = 0x20,
        DISABLE_OFFSCREEN = 0x40,
        FLAT_SCROLLBAR = 0x80,
        DIV_BLOCKDEFAULT = 0x100,
        ACTIVATE_CLIENTHIT_ONLY = 0x200,
        OVERRIDEBEHAVIORFACTORY = 0x400,
        CODEPAGELINKEDFONTS = 0x800,
        URL_ENCODING_DISABLE_UTF8 = 0x1000,
        URL_ENCODING_ENABLE_UTF8 = 0x2000,
        ENABLE_FORMS_AUTOCOMPLETE = 0x4000,
        /// <summary>
        /// Bit 0x8000 is skipped here, so the next flag after ENABLE_FORMS_AUTOCOMPLETE is 0x10000.
        /// </summary>
        ENABLE_INPLACE_NAVIGATION = 0x10000,
        IME_ENABLE_RECONVERSION = 0x20000,
        THEME = 0x40000,
        NOTHEME = 0x80000,
        NOPICS = 0x100000,
        NO3DOUTERBORDER = 0x200000,
        DISABLE_EDIT_NS_FIXUP = 0x400000,
        LOCAL_MACHINE_ACCESS_CHECK = 0x800000,
        DISABLE_UNTRUSTEDPROTOCOL = 0x1000000,
        HOST_NAVIGATES = 0x2000000,
        ENABLE_REDIRECT_NOTIFICATION = 0x4000000,
        USE_WINDOWLESS_SELECTCONTROL = 0x8000000,
        USE_WINDOWED_SELECTCONTROL = 0x10000000,
        ENABLE_ACTIVEX_INACTIVATE_MODE = 0x20000000,
        /// <summary>
        /// DPI_AWARE is the highest bit used, so every combination still fits a signed int.
        /// </summary>
        DPI_AWARE = 0x40000000
    }
}
