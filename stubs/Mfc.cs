// Stand-in for the MFC and Win32 calls the module makes, on Windows Forms: a window handle is the
// handle of a Windows Forms control.
using System.Runtime.InteropServices;

internal partial class Module
{
    private static unsafe AFX_MODULE_STATE* moduleState;

    // CWnd's default handling; nothing to refuse.
    public static unsafe int WindowStyle(WindowHandle* window)
    {
        return 0;
    }

    public static unsafe void MoveWindow(WindowHandle* window, int x, int y, int width, int height, int repaint)
    {
        System.Windows.Forms.Control.FromHandle(new System.IntPtr(*(int*)((nint)window + 32))).SetBounds(x, y, width, height);
    }

    public static unsafe void EnableWindow(HWND__* window, int enable)
    {
        System.Windows.Forms.Control.FromHandle(new System.IntPtr((int)window)).Enabled = enable != 0;
    }

    // The Windows Forms control site holds nothing to release.
    public static unsafe void ReleaseSite(COleControlSite* site)
    {
    }

    // One zeroed block kept for the process.
    public static unsafe AFX_MODULE_STATE* AfxGetModuleState()
    {
        if (moduleState == null)
        {
            moduleState = (AFX_MODULE_STATE*)AllocateMemory(48);
            for (int offset = 0; offset < 48; offset += 4)
            {
                *(int*)((nint)moduleState + offset) = 0;
            }
        }

        return moduleState;
    }
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct WindowHandle { }

internal struct HWND__ { }

internal struct HINSTANCE__ { }

[StructLayout(LayoutKind.Sequential, Size = 48)]
internal struct AFX_MODULE_STATE { }

internal struct COleControlSite { }

internal struct CWinFormsControlSite { }

internal struct CObject { }

internal struct CArchive { }

internal struct CDumpContext { }

internal struct CDataExchange { }

internal struct tagCREATESTRUCTW { }
