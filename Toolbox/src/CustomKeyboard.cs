/*
 * Provides an on-screen keyboard control: a TextBox above three interchangeable key panels
 * (alphabetic, numeric and one named SDI), each drawing a grid of labelled cells and turning taps
 * into system keystrokes through keybd_event from coredll.dll. On mouse-down a panel records the
 * press point and repaints that cell highlighted. On mouse-up it maps both the press and release
 * points to grid cells, and only if they match does the panel's MouseUpSendKey inject the key, or
 * ask the parent CustomKeyboard to switch panels through SetMode. Mouse-down on any panel also
 * focuses the TextBox so injected keys land there, and the TextBox's text changes are re-raised as
 * CustomTextChanged. Painting goes through a retained back buffer, so a repaint can redraw a
 * single cell and leave the rest as it was drawn before.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Toolbox
{
 /// <summary>
 /// Hosts the TextBox and the three panels as child controls. The nested panel classes reach the
 /// Win32 imports and key constants through this class, and find an instance of it as their Parent
 /// when a mode key is pressed.
 /// </summary>
 public class CustomKeyboard : System.Windows.Forms.UserControl
 {
  /// <summary>
  /// Zero flags passed to keybd_event mean a key press, and KEYEVENTF_KEYUP marks the release.
  /// Every key injected in this file is sent as a press followed by a release, with modifiers
  /// pressed before the key and released after it.
  /// </summary>
  private  const int KEYEVENTF_KEYDOWN = 0x0000;
  private  const int KEYEVENTF_KEYUP  = 0x0002;

  /// <summary>
  /// Imported from coredll.dll, the Windows CE system library. keybd_event synthesizes a key event
  /// that is delivered to whichever window currently has input focus, not to this control
  /// specifically.
  /// </summary>
  [System.Runtime.InteropServices.DllImport("coredll.dll",EntryPoint="keybd_event",SetLastError=true)]
  private static extern void keybd_event(byte bVk,
   byte bScan,
   int dwFlags,
   int dwExtraInfo);
  /// <summary>
  /// Only bit 0 of the result is read in this file. For Keys.Capital that bit is set while Caps
  /// Lock is toggled on.
  /// </summary>
  [System.Runtime.InteropServices.DllImport("coredll.dll",EntryPoint="GetKeyState")]
  private static extern int GetKeyState(Keys vKey);

  /// <summary>
  /// Windows virtual-key codes. The KEY_MAP tables below are built from these fields, so the byte
  /// stored in a cell is exactly the code injected when that cell is tapped.
  /// </summary>
  private static byte VK_BACK = 0x08;
  private static byte VK_TAB = 0x09;
  private static byte VK_RETURN = 0x0D;
  private static byte VK_SHIFT = 0x10;
  private static byte VK_CONTROL= 0x11;
  private static byte VK_CAPITAL = 0x14;
  private static byte VK_SPACE = 0x20;
  private static byte VK_DELETE = 0x2E;
  private static byte VK_0 = 0x30;
  private static byte VK_1 = 0x31;
  private static byte VK_2 = 0x32;
  private static byte VK_3 = 0x33;
  private static byte VK_4 = 0x34;
  private static byte VK_5 = 0x35;
  private static byte VK_6 = 0x36;
  private static byte VK_7 = 0x37;
  private static byte VK_8 = 0x38;
  private static byte VK_9 = 0x39;
  private static byte VK_A = 0x41;
  private static byte VK_B = 0x42;
  private static byte VK_C = 0x43;
  private static byte VK_D = 0x44;
  private static byte VK_E = 0x45;
  private static byte VK_F = 0x46;
  private static byte VK_G = 0x47;
  private static byte VK_H = 0x48;
  private static byte VK_I = 0x49;
  private static byte VK_J = 0x4A;
  private static byte VK_K = 0x4B;
  private static byte VK_L = 0x4C;
  private static byte VK_M = 0x4D;
  private static byte VK_N = 0x4E;
  private static byte VK_O = 0x4F;
  private static byte VK_P = 0x50;
  private static byte VK_Q = 0x51;
  private static byte VK_R = 0x52;
  private static byte VK_S = 0x53;
  private static byte VK_T = 0x54;
  private static byte VK_U = 0x55;
  private static byte VK_V = 0x56;
  private static byte VK_W = 0x57;
  private static byte VK_X = 0x58;
  private static byte VK_Y = 0x59;
  private static byte VK_Z = 0x5A;
  private static byte VK_ADD = 0x6B;
  private static byte VK_SUBTRACT = 0x6D;
  private static byte VK_DECIMAL = 0x6E;
  private static byte VK_LSHIFT = 0xA0;
  private static byte VK_RSHIFT = 0xA1;
  private static byte VK_LCONTROL = 0xA2;
  private static byte VK_RCONTROL = 0xA3;
  private static byte VK_SEMI = 0xBA;
  private static byte VK_EQ = 0xBB;
  private static byte VK_COMMA = 0xBC;
  private static byte VK_DASH = 0xBD;
  private static byte VK_DOT = 0xBE;
  private static byte VK_SLASH = 0xBF;
  private static byte VK_BAPOS = 0xC0;
  private static byte VK_LBRAC = 0xDB;
  private static byte VK_BSLASH = 0xDC;
  private static byte VK_RBRAC = 0xDD;
  private static byte VK_APOS = 0xDE;
  private static byte VK_F1 = 0x70;
  private static byte VK_F2 = 0x71;
 
  /// <summary>
  /// Shared press/release tracking and back-buffer painting. Subclasses supply the grid layout
  /// through three overrides: DrawKeyboard draws the keys, ConvertCoord turns a pixel point into a
  /// row and column, and MouseUpSendKey acts on a confirmed tap.
  /// </summary>
  public class KeyboardPanel:System.Windows.Forms.Panel
  {
   /// <summary>
   /// Kept between paints on purpose: a partial repaint draws only one cell onto this bitmap and
   /// relies on the other cells still holding the previous picture.
   /// </summary>
   private System.Drawing.Bitmap _backBuffer = null; 
   protected Font KeyFont;
   /// <summary>
   /// Pixel point of the press in progress, or -1 when there is none. Set on mouse-down and cleared
   /// on mouse-up.
   /// </summary>
   public int iCurrentX=-1;
   public int iCurrentY=-1;
   /// <summary>
   /// Pixel point of the most recently highlighted key, copied from iCurrentX/Y during a paint.
   /// While it is not -1, a paint redraws only that one key instead of the whole grid.
   /// </summary>
   public int iLastX = -1;
   public int iLastY = -1;
   public KeyboardPanel()
   {
    KeyFont = new System.Drawing.Font("Tohoma", 8, System.Drawing.FontStyle.Regular);
    Init();
   }
   /// <summary>
   /// Resets both points to -1 so the next paint takes the full-grid branch of DrawKeyboard.
   /// SetMode calls this just before showing a panel.
   /// </summary>
   public void Init()
   {
    iCurrentX=-1;
    iCurrentY=-1;
    iLastX = -1;
    iLastY = -1;
   }
   /// <summary>
   /// Left empty so the background is not erased separately; OnPaint covers the client area with
   /// the buffer image instead.
   /// </summary>
   protected override void OnPaintBackground(PaintEventArgs e)
   {
   }

   /// <summary>
   /// The buffer is sized to the client area, so a resize drops it and the next OnPaint allocates a
   /// bitmap of the new size.
   /// </summary>
   protected override void OnResize(EventArgs e)
   {
    if(_backBuffer != null)
    { 
     // On resize, dispose of existing backbuffer and set to null
     _backBuffer.Dispose();
     _backBuffer = null;
    }
    
    base.OnResize(e);
   }

    protected override void OnPaint(PaintEventArgs e)
   {
    // Draw onto backbuffer
    Graphics gBackBuffer = null;
    // The bitmap is created lazily at the current ClientSize, so it needs a non-zero width and
    // height at that moment.
    if(_backBuffer == null)
    {
     // Allocate offscreen buffer
     _backBuffer = new System.Drawing.Bitmap(ClientSize.Width, ClientSize.Height);
     // Create Graphics object to draw on backbuffer
     gBackBuffer = System.Drawing.Graphics.FromImage(_backBuffer);
    }
    else
    {
     // Reusing the existing bitmap keeps whatever earlier paints drew on it, which the single-cell
     // repaint depends on.
     gBackBuffer = System.Drawing.Graphics.FromImage(_backBuffer);
    }
  
    // Draw
    DrawKeyboard(gBackBuffer);
    // Dispose Graphics object since we're done drawing on it
    gBackBuffer.Dispose();

    // Blit backbuffer to screen; this is much faster than drawing on the screen
    // each time we want to update the UI
    e.Graphics.DrawImage(_backBuffer, 0, 0);
   }

   /// <summary>
   /// Records the press point and repaints so the pressed cell appears highlighted. No key is sent
   /// until mouse-up confirms the tap.
   /// </summary>
   protected override void OnMouseDown(MouseEventArgs e)
   {
    this.iCurrentX = e.X;
    this.iCurrentY = e.Y;
    this.Invalidate();
    base.OnMouseDown (e);
   }
   /// <summary>
   /// Sends a key only when press and release fall on the same logical key, so sliding a finger off
   /// a key cancels it.
   /// </summary>
   protected override void OnMouseUp(MouseEventArgs e)
   {
    #region CURRENT POSITION
    // Local copies are used because ConvertCoord overwrites its arguments with a row and a column.
    int iCurrentY = this.iCurrentY;
    int iCurrentX = this.iCurrentX;
    #endregion
    #region LAST POSITION
    int iLastY = e.Y;
    int iLastX = e.X;
    #endregion
    #region CONVERT COORD
    // Each call turns (y, x) pixels into (row, column). Example on a 315×150 alpha panel with
    // 21×25 cells: a press at x 100, y 60 gives row 60/25 = 2 and column 100/21 = 4, which is the
    // E key.
    ConvertCoord(ref iCurrentY,ref iCurrentX);
    ConvertCoord(ref iLastY,ref iLastX);
    #endregion
    // Different cells: the press is cancelled and the repaint restores the cell. Returning here
    // also skips base.OnMouseUp, so no MouseUp event is raised for a cancelled tap.
    if(iCurrentY!=iLastY ||
     iCurrentX!=iLastX)
    {
     this.iCurrentX = -1;
     this.iCurrentY = -1;
     this.Invalidate();
     return;
    }

    // The press fields are cleared after sending, so the following paint sees only iLastX/Y and
    // redraws the pressed cell in its normal colour.
    MouseUpSendKey(iCurrentY,iCurrentX);
    this.iCurrentX = -1;
    this.iCurrentY = -1;
    this.Invalidate();
    // Raises MouseUp only for a completed tap.
    base.OnMouseUp (e);
   }


   //Graphic
   protected virtual void DrawKeyboard(Graphics g)
   {
   }
   //Convert Coordinate
   public virtual void ConvertCoord(ref int i,ref int j)
   {
   }
   //Keydown
   protected virtual void MouseUpSendKey(int i,int j)
   {
   }
  }

  //SDI
  public class SDIKeyboardPanel:KeyboardPanel
  {
   #region KEYMAP,KEYSTRING
   /// <summary>
   /// The panel is split into KEY_COLS × KEY_ROWS equal cells by integer division. Leftover pixels
   /// on the right and bottom belong to no key: a press there yields column 8 or row 3, which the
   /// range checks ignore.
   /// </summary>
   static private int KEY_COLS = 8;
   static private int KEY_ROWS = 3;

   /// <summary>
   /// Indexed row by column like KEY_STRING. Cell (1,5) reuses VK_1 and (1,6) reuses VK_SLASH
   /// because MouseUpSendKey holds Shift for those two cells, giving the '!' and '?' labels on a US
   /// layout. The VK_F1 and VK_F2 cells at (1,7) and (2,7) are never sent, because taps there take
   /// the mode-switch branches.
   /// </summary>
   static private byte[,] KEY_MAP = new byte[,] 
    {
     {VK_A,VK_C,VK_D,VK_I,VK_M,VK_R,VK_V,VK_X},
     {VK_1,VK_2,VK_3,VK_4,VK_5,VK_1,VK_SLASH,VK_F1},
     {VK_6,VK_7,VK_8,VK_9,VK_0,VK_RETURN,VK_BACK,VK_F2}};

   static private string[,] KEY_STRING = new string[,] 
    {
     {"A","C","D","I","M","R","V","X"},
     {"1","2","3","4","5","!","?","ABC"},
     {"6","7","8","9","0","Return","Back","Num"}};
   
   #endregion

   #region DRAW KEYBOARD
   /// <summary>
   /// Works in two modes. While a press or a last-highlighted key is recorded, only that one cell
   /// is repainted, in white while pressed and in BackColor after release. Otherwise the whole grid
   /// is drawn on a cleared background.
   /// </summary>
   protected override void DrawKeyboard(Graphics g)
   {
    string[,] szKeyString = KEY_STRING;
    System.Drawing.StringFormat strformat = new System.Drawing.StringFormat();
            strformat.LineAlignment = StringAlignment.Center;
            strformat.Alignment = StringAlignment.Center;
    int width = this.Width/KEY_COLS;
    int height = this.Height/KEY_ROWS;
     
    // && binds tighter than ||, so the test reads (a press is in progress) or (a key was last
    // highlighted).
    if(iCurrentX>-1 && iCurrentY>-1 || 
     iLastX>-1 && iLastY>-1)
    {
     Color bgColor = this.BackColor;
     if(iCurrentX>-1 && iCurrentY>-1)
     {
      // Remembers the pressed point so the paint after release can find and restore this same
      // cell.
      iLastX = iCurrentX;
      iLastY = iCurrentY;
      bgColor = Color.White;
     }

     // The row comes from y and the column from x.
     int i = this.iLastY/height;
     int j = this.iLastX/width;

     ConvertMapCoord(ref i,ref j);

     // An out-of-range cell, such as a press in the leftover pixels, draws nothing. The braced
     // block after this statement is an ordinary block that runs in every other case.
     if (i<=-1||j<=-1 || i>=szKeyString.GetLength(0) || j >= szKeyString.GetLength(1))return;
     {
      // Width and height are reduced by one so the outline stays inside this cell and does not
      // overwrite the neighbouring cell's edge.
      Rectangle rect = new Rectangle((j) * width,(i) * height,width-1,height- 1);
      g.FillRectangle(new System.Drawing.SolidBrush(bgColor), rect);
      g.DrawRectangle(new System.Drawing.Pen(this.ForeColor),rect);
      g.DrawString(szKeyString[i,j], this.KeyFont, new System.Drawing.SolidBrush(this.ForeColor), rect, strformat);
     }
     return;
    }
    // Full redraw: clear the whole buffer, frame it, then outline and label every cell.
    g.FillRectangle(new System.Drawing.SolidBrush(this.BackColor), new Rectangle(0,0,this.Width,this.Height));
    g.DrawRectangle(new System.Drawing.Pen(this.ForeColor), new Rectangle(0,0,this.Width-1,this.Height-1));

    for(int i =0 ; i<KEY_ROWS ; i++)
    {
     for(int j =0 ; j<KEY_COLS ; j++)
     {
      Rectangle rect = new Rectangle((j) * width,(i) * height,width-1,height- 1);
      g.DrawRectangle(new System.Drawing.Pen(this.ForeColor),rect);
      g.DrawString(szKeyString[i,j], this.KeyFont, new System.Drawing.SolidBrush(this.ForeColor), rect, strformat);
     }
    }

   #endregion
   }

   #region CONVERT ROW AND COL
   /// <summary>
   /// Leaves row and column unchanged, since every key of this panel is one cell wide.
   /// </summary>
   public void ConvertMapCoord(ref int i,ref int j)
   {
   }
   //Mouse Up
   public override void ConvertCoord(ref int i,ref int j)
   {
    // Uses the same integer cell size as DrawKeyboard, so hit testing and drawing agree on where
    // each key is.
    int width = this.Width/KEY_COLS;
    int height = this.Height/KEY_ROWS;
    
    i = i / height;
    j = j / width;

    ConvertMapCoord(ref i,ref j);
   }
   #endregion
   
   //Keydown
   protected override void MouseUpSendKey(int i,int j)
   {
    #region SDI mode
    // Mode keys: (1,7) shows the alpha panel and (2,7) the numeric panel. If the parent is not a
    // CustomKeyboard, the branch ends without sending anything, because the else below is not
    // reached.
    if(i==1 && j==7)
    {
     CustomKeyboard ctlKeyboard = this.Parent as CustomKeyboard;
     if(ctlKeyboard!=null)
     {
      ctlKeyboard.SetMode(CustomKeyboard.Mode.ALPHA);
      return;
     }
    }
    else if(i==2 && j==7)
    {
     CustomKeyboard ctlKeyboard = this.Parent as CustomKeyboard;
     if(ctlKeyboard!=null)
     {
      ctlKeyboard.SetMode(CustomKeyboard.Mode.NUMBER);
      return;
     }
    }
    #endregion
    else
    {
    #region IS CAPMODE
    // Caps Lock state from bit 0. Row 0 letters get Shift only while Caps Lock is off, so they
    // come out uppercase in both cases, since Caps Lock already capitalizes them when it is on.
    bool boCaps = ((CustomKeyboard.GetKeyState(Keys.Capital)&0x0001)!=0);
    if((i==1 && j==5)||
     (i==1 && j==6)||
     (!boCaps && i == 0))
     CustomKeyboard.keybd_event(
      CustomKeyboard.VK_SHIFT, // virtual-key 
      0,        // hardware scan code
      0,        // flags
      0);        // extra information
    #endregion

    // Cells outside the table, such as those from presses in the leftover pixels, send no key.
    if(i<KEY_MAP.GetLength(0) &&
     j<KEY_MAP.GetLength(1))
    {
     // Press then release, producing one keystroke in the focused window.
     CustomKeyboard.keybd_event(
      KEY_MAP[i,j], // virtual-key 
                 0,        // hardware scan code
                 0,        // flags
                 0);        // extra information

     CustomKeyboard.keybd_event(
      KEY_MAP[i,j], // virtual-key 
      0,        // hardware scan code
      CustomKeyboard.KEYEVENTF_KEYUP,        // flags
      0);        // extra information
    }

    // Releases Shift under exactly the condition that pressed it, so Shift is never left held
    // down. boCaps is read only once above, so both checks agree even if Caps Lock changes in
    // between.
    if((i==1 && j==5)||
     (i==1 && j==6)||
     (!boCaps && i == 0))
     CustomKeyboard.keybd_event(
      CustomKeyboard.VK_SHIFT, // virtual-key 
                 0,        // hardware scan code
                 CustomKeyboard.KEYEVENTF_KEYUP,        // flags
                 0);        // extra information
    }
   }
  }

  //NUMBER
  public class NumberKeyboardPanel:KeyboardPanel
  {
   #region KEYMAP,KEYSTRING
   /// <summary>
   /// 8 × 2 grid; the same integer cell sizing applies as in the other panels.
   /// </summary>
   static private int KEY_COLS = 8;
   static private int KEY_ROWS = 2;

   /// <summary>
   /// (0,7) and (1,7) hold VK_F1 and VK_F2 but act as mode keys, so those codes are never sent from
   /// this panel.
   /// </summary>
   static private byte[,] KEY_MAP = new byte[,] 
    {
     {VK_1,VK_2,VK_3,VK_4,VK_5,VK_ADD,VK_SUBTRACT,VK_F1},
     {VK_6,VK_7,VK_8,VK_9,VK_0,VK_DECIMAL,VK_BACK,VK_F2}};

   static private string[,] KEY_STRING = new string[,] 
    {
     {"1","2","3","4","5","+","-","ABC"},
     {"6","7","8","9","0",".","Back","SDI"}};
   
   #endregion

   #region DRAW KEYBOARD
   /// <summary>
   /// Uses the same single-cell or full-grid scheme as the SDI panel. No coordinate remapping is
   /// applied here, and every key is one cell wide.
   /// </summary>
   protected override void DrawKeyboard(Graphics g)
   {
    string[,] szKeyString = KEY_STRING;
    System.Drawing.StringFormat strformat = new System.Drawing.StringFormat();
            strformat.LineAlignment = StringAlignment.Center;
            strformat.Alignment = StringAlignment.Center;
    int width = this.Width/KEY_COLS;
    int height = this.Height/KEY_ROWS;
     
    if(iCurrentX>-1 && iCurrentY>-1 || 
     iLastX>-1 && iLastY>-1)
    {
     Color bgColor = this.BackColor;
     if(iCurrentX>-1 && iCurrentY>-1)
     {
      iLastX = iCurrentX;
      iLastY = iCurrentY;
      bgColor = Color.White;
     }

     int i = this.iLastY/height;
     int j = this.iLastX/width;

     if (i<=-1||j<=-1 || i>=szKeyString.GetLength(0) || j >= szKeyString.GetLength(1))return;
     {
      Rectangle rect = new Rectangle((j) * width,(i) * height,width-1,height- 1);
      g.FillRectangle(new System.Drawing.SolidBrush(bgColor), rect);
      g.DrawRectangle(new System.Drawing.Pen(this.ForeColor),rect);
      g.DrawString(szKeyString[i,j], this.KeyFont, new System.Drawing.SolidBrush(this.ForeColor), rect, strformat);
     }
     return;
    }
    g.FillRectangle(new System.Drawing.SolidBrush(this.BackColor), new Rectangle(0,0,this.Width,this.Height));
    g.DrawRectangle(new System.Drawing.Pen(this.ForeColor), new Rectangle(0,0,this.Width-1,this.Height-1));

    for(int i =0 ; i<KEY_ROWS ; i++)
    {
     for(int j =0 ; j<KEY_COLS ; j++)
     {
      Rectangle rect = new Rectangle((j) * width,(i) * height,width-1,height- 1);
      g.DrawRectangle(new System.Drawing.Pen(this.ForeColor),rect);
      g.DrawString(szKeyString[i,j], this.KeyFont, new System.Drawing.SolidBrush(this.ForeColor), rect, strformat);
     }
    }

   #endregion
   }

   #region CONVERT ROW AND COL
   public void ConvertMapCoord(ref int i,ref int j)
   {
   }
   //Mouse Up
   public override void ConvertCoord(ref int i,ref int j)
   {
    int width = this.Width/KEY_COLS;
    int height = this.Height/KEY_ROWS;
    
    i = i / height;
    j = j / width;

    ConvertMapCoord(ref i,ref j);
   }
   #endregion
   
   
   //Keydown
   protected override void MouseUpSendKey(int i,int j)
   {
    #region ALPHABET mode
    // (0,7) switches to the alpha panel and (1,7) to the SDI panel. Any other in-range cell sends
    // its KEY_MAP code as a press and release, with no modifiers.
    if(i==0 && j==7)
    {
     CustomKeyboard ctlKeyboard = this.Parent as CustomKeyboard;
     if(ctlKeyboard!=null)
     {
      ctlKeyboard.SetMode(CustomKeyboard.Mode.ALPHA);
      return;
     }
    }
    #endregion
    #region SDI mode
    else if(i==1 && j==7)
    {
     CustomKeyboard ctlKeyboard = this.Parent as CustomKeyboard;
     if(ctlKeyboard!=null)
     {
      ctlKeyboard.SetMode(CustomKeyboard.Mode.SDI);
      return;
     }
    }
    #endregion
    else
    if(i<KEY_MAP.GetLength(0) &&
     j<KEY_MAP.GetLength(1))
    {
     CustomKeyboard.keybd_event(
      KEY_MAP[i,j], // virtual-key 
      0,        // hardware scan code
      0,        // flags
      0);        // extra information

     CustomKeyboard.keybd_event(
      KEY_MAP[i,j], // virtual-key 
      0,        // hardware scan code
      CustomKeyboard.KEYEVENTF_KEYUP,        // flags
      0);        // extra information
    }
   }
  }

  //Alpha KeyboardPanel
  public class AlphaKeyboardPanel:KeyboardPanel
  {
  
   #region KEY MAP
   /// <summary>
   /// 15 × 6 grid. Wide keys occupy several cells that all hold the same code, and ConvertMapCoord
   /// folds those cells onto the key's leftmost column.
   /// </summary>
   static private int KEY_COLS = 15;
   static private int KEY_ROWS = 6;

   /// <summary>
   /// Rows 0 and 1 share their codes: row 0 is the shifted symbol row and gets Shift added in
   /// MouseUpSendKey, while row 1 gives the plain digits. Row 5, columns 2 and 3 (VK_F1, VK_F2) act
   /// as mode keys and are not sent.
   /// </summary>
   static private byte[,] KEY_MAP = new byte[,] 
    {
     {VK_BAPOS,VK_1,VK_2,VK_3,VK_4,VK_5,VK_6,VK_7,VK_8,VK_9,VK_0,VK_DASH,VK_EQ,VK_BACK,VK_BACK},
     {VK_BAPOS,VK_1,VK_2,VK_3,VK_4,VK_5,VK_6,VK_7,VK_8,VK_9,VK_0,VK_DASH,VK_EQ,VK_DELETE,VK_DELETE},
     {VK_TAB,VK_TAB,VK_Q,VK_W,VK_E,VK_R,VK_T,VK_Y,VK_U,VK_I,VK_O,VK_P,VK_LBRAC,VK_RBRAC,VK_BSLASH},
     {VK_CAPITAL,VK_CAPITAL,VK_A,VK_S,VK_D,VK_F,VK_G,VK_H,VK_J,VK_K,VK_L,VK_SEMI,VK_APOS,VK_RETURN,VK_RETURN},
     {VK_LSHIFT,VK_LSHIFT,VK_Z,VK_X,VK_C,VK_V,VK_B,VK_N,VK_M,VK_COMMA,VK_DOT,VK_SLASH,VK_RSHIFT,VK_RSHIFT,VK_RSHIFT},
     {VK_LCONTROL,VK_LCONTROL,VK_F1,VK_F2,VK_SPACE,VK_SPACE,VK_SPACE,VK_SPACE,VK_SPACE,VK_SPACE,VK_SPACE,VK_SPACE,VK_SPACE,VK_RCONTROL,VK_RCONTROL}};

   #endregion

   #region KEY STRING
   /// <summary>
   /// Labels for the state with Shift and Caps both off. The four tables differ only in letter case
   /// and in the shifted punctuation of rows 2 to 4. GetKeyString picks one of them from
   /// boShiftMode and boCapMode.
   /// </summary>
   static private string[,] KEY_STRING = new string[,]
    {
     {"~","!","@","#","$","%","^","&","*","(",")","_","+","Back","BS"},
     {"`","1","2","3","4","5","6","7","8","9","0","-","=","Del","Del"},
     {"Tab","tab","q","w","e","r","t","y","u","i","o","p","[","]","\\"},
     {"Cap","cap","a","s","d","f","g","h","j","k","l",";","'","Return","ret"},
     {"Shift","shift","z", "x","c","v","b","n","m",",",".","/","Shift","Shift","Shift"},
     {"Ctrl","ctrl","Num","SDI","","","","","","","","","","Ctrl","Ctrl"}};

   static private string[,] KEY_STRING2 = new string[,]
    {
     {"~","!","@","#","$","%","^","&","*","(",")","_","+","Back","BS"},
     {"`","1","2","3","4","5","6","7","8","9","0","-","=","Del","Del"},
     {"Tab","tab","Q","W","E","R","T","Y","U","I","O","P","{","}","|"},
     {"Cap","cap","A","S","D","F","G","H","J","K","L",":","\"","Return","Ret"},
     {"Shift","shift","Z","X","C","V","B","N","M","<",">","?","Shift","Shift","Shift"},
     {"Ctrl","ctrl","Num","SDI","","","","","","","","","","Ctrl","Ctrl"}};

   static private string[,] KEY_STRING3 = new string[,]
    {
     {"~","!","@","#","$","%","^","&","*","(",")","_","+","Back","BS"},
     {"`","1","2","3","4","5","6","7","8","9","0","-","=","Del","Del"},
     {"Tab","tab","Q","W","E","R","T","Y","U","I","O","P","[","]","\\"},
     {"Cap","cap","A","S","D","F","G","H","J","K","L",";","'","Return","Ret"},
     {"Shift","shift","Z","X","C","V","B","N","M",",",".","/","Shift","Shift","Shift"},
     {"Ctrl","ctrl","Num","SDI","","","","","","","","","","Ctrl","Ctrl"}};
   
   static private string[,] KEY_STRING4 = new string[,]
    {
     {"~","!","@","#","$","%","^","&","*","(",")","_","+","Back","BS"},
     {"`","1","2","3","4","5","6","7","8","9","0","-","=","Del","Del"},
     {"Tab","tab","q","w","e","r","t","y","u","i","o","p","{","}","|"},
     {"Cap","cap","a","s","d","f","g","h","j","k","l",":","\"","Return","ret"},
     {"Shift","shift","z","x","c","v","b","n","m","<",">","?","Shift","Shift","Shift"},
     {"Ctrl","ctrl","Num","SDI","","","","","","","","","","Ctrl","Ctrl"}};
   #endregion

   #region GET VARIABLE
   /// <summary>
   /// Sticky modifiers toggled by the on-screen Shift and Ctrl keys. They apply to the next
   /// ordinary key and are then cleared. boCapMode is overwritten with the system Caps Lock state
   /// on every paint.
   /// </summary>
   public bool boShiftMode = false;
   public bool boCtrlMode = false;
   public bool boCapMode = false;
   #endregion

   #region CONVERT ROW AND COL
   /// <summary>
   /// Folds every cell of a wide key onto its anchor cell. A press and release on different parts
   /// of the same key then compare equal in OnMouseUp, and drawing starts at the key's left edge.
   /// Example: the space bar cells (5,5) to (5,12) all become (5,4), and the right Shift cells
   /// (4,13) and (4,14) become (4,12).
   /// </summary>
   public void ConvertMapCoord(ref int i,ref int j)
   {
    if(i==2 && j==1)
     j=0;
    if(i==3 && j==1)
     j=0;
    if(i==4 && j==1)
     j=0;
    if(i==5 && j==1)
     j=0;
    if(i==0 && j==14)
     j=13;
    if(i==1 && j==14)
     j=13;
    if(i==3 && j==14)
     j=13;
    if(i==5 && j==14)
     j=13;
    if(i==4)
    {
     if(j==14 || j==13)
      j=12;
    }
    if(i==5)
    {
     if(j==05 || j==06 || j==07 || j==08
      || j==09 || j==10 ||j==11 || j==12)
      j=04;
    }
   }
   //Mouse Up
   public override void ConvertCoord(ref int i,ref int j)
   {
    // Same integer cell size as DrawKeyboard. For example, a 315×150 panel gives cells 315/15 = 21
    // pixels wide and 150/6 = 25 pixels high.
    int width = this.Width/KEY_COLS;
    int height = this.Height/KEY_ROWS;
    i = i / height;
    j = j / width;

    ConvertMapCoord(ref i,ref j);
   }
   #endregion

   #region KEY STRING
   /// <summary>
   /// Shift and Caps together give lowercase letters with shifted punctuation (KEY_STRING4),
   /// matching how Caps Lock inverts Shift for letters only. Shift alone uses KEY_STRING2 and Caps
   /// alone uses KEY_STRING3.
   /// </summary>
   private string[,] GetKeyString()
   {
    if(!boShiftMode && !boCapMode)return KEY_STRING;
    if(boShiftMode && boCapMode)return KEY_STRING4;
    if(boShiftMode)return KEY_STRING2;
    return KEY_STRING3;
   }
   #endregion

   #region DRAW KEYBOARD
   /// <summary>
   /// Like the other panels, it repaints one key while a press or last highlight is recorded. Here,
   /// however, wide keys are drawn at their full span and the modifier keys follow their own rules.
   /// In the full pass, the Shift, Ctrl and Caps keys whose mode is on are filled white before the
   /// grid is outlined.
   /// </summary>
   protected override void DrawKeyboard(Graphics g)
   {
    string[,] szKeyString = KEY_STRING;
    // Reading the system toggle on each paint keeps the labels and the Caps highlight in step with
    // the real Caps Lock state.
    boCapMode = ((CustomKeyboard.GetKeyState(Keys.Capital)&0x0001)!=0);
    szKeyString = GetKeyString();
    System.Drawing.StringFormat strformat = new System.Drawing.StringFormat();
            strformat.LineAlignment = StringAlignment.Center;
            strformat.Alignment = StringAlignment.Center;
    int width = this.Width/KEY_COLS;
    int height = this.Height/KEY_ROWS;
     
    if(iCurrentX>-1 && iCurrentY>-1 || 
     iLastX>-1 && iLastY>-1)
    {
     // Stays true unless a Shift or Caps release needs the whole keyboard redrawn. In that case
     // iLastX/Y are cleared so the full-grid path below also clears the background.
     bool boExit = true;
     Color bgColor = this.BackColor;
     if(iCurrentX>-1 && iCurrentY>-1)
     {
      iLastX = iCurrentX;
      iLastY = iCurrentY;
      bgColor = Color.White;
     }

     int i = this.iLastY/height;
     int j = this.iLastX/width;

     ConvertMapCoord(ref i,ref j);

     if (i<=-1||j<=-1 || i>=szKeyString.GetLength(0) || j >= szKeyString.GetLength(1))return;
     // Two-cell keys that carry no mode (Tab, Back, Del and Return) are highlighted and restored
     // like ordinary keys, but at double width.
     if((i==2 && j==0) ||
      (i==0 && j==13) ||
      (i==1 && j==13) ||
      (i==3 && j==13))
     {
      Rectangle rect = new Rectangle((j) * width,(i) * height,width*2-1,height- 1);
      g.FillRectangle(new System.Drawing.SolidBrush(bgColor), rect);
      g.DrawRectangle(new System.Drawing.Pen(this.ForeColor),rect);
      g.DrawString(szKeyString[i,j], this.KeyFont, new System.Drawing.SolidBrush(this.ForeColor), rect, strformat);
     }
     else if((i==5 && j==0) ||(i==5 && j==13) )
     {
      // Ctrl keys are painted only while pressed, using the colour opposite to the current
      // boCtrlMode. The release then toggles the mode and that paint draws nothing for this cell,
      // so the cell already shows the new state.
      if(iCurrentX>-1 && iCurrentY>-1)
      {
       bgColor = this.boCtrlMode?this.BackColor:Color.White;
       Rectangle rect = new Rectangle((j) * width,(i) * height,width*2-1,height- 1);
       g.FillRectangle(new System.Drawing.SolidBrush(bgColor), rect);
       g.DrawRectangle(new System.Drawing.Pen(this.ForeColor),rect);
       g.DrawString(szKeyString[i,j], this.KeyFont, new System.Drawing.SolidBrush(this.ForeColor), rect, strformat);
      }
     }
     else if((i==3 && j==0) ||(i==4 && j==0) )
     {
      // Caps and left Shift use the same Ctrl-based colour while pressed. On release the whole
      // keyboard is redrawn, so the label table and the mode highlights switch together.
      if(iCurrentX>-1 && iCurrentY>-1)
      {
       bgColor = this.boCtrlMode?this.BackColor:Color.White;
       Rectangle rect = new Rectangle((j) * width,(i) * height,width*2-1,height- 1);
       g.FillRectangle(new System.Drawing.SolidBrush(bgColor), rect);
       g.DrawRectangle(new System.Drawing.Pen(this.ForeColor),rect);
       g.DrawString(szKeyString[i,j], this.KeyFont, new System.Drawing.SolidBrush(this.ForeColor), rect, strformat);
      }
      else
      {
       // Clearing the last point lets the code below see no pending key, so it wipes the buffer
       // before the full redraw.
       this.iLastX = -1;
       this.iLastY = -1;
       boExit = false;
      }
     }
     else if(i==4 && j==12)
     {
      // Right Shift spans three cells; otherwise it is handled like the left Shift.
      if(iCurrentX>-1 && iCurrentY>-1)
      {
       bgColor = this.boCtrlMode?this.BackColor:Color.White;
       Rectangle rect = new Rectangle((j) * width,(i) * height,width*3-1,height- 1);
       g.FillRectangle(new System.Drawing.SolidBrush(bgColor), rect);
       g.DrawRectangle(new System.Drawing.Pen(this.ForeColor),rect);
       g.DrawString(szKeyString[i,j], this.KeyFont, new System.Drawing.SolidBrush(this.ForeColor), rect, strformat);
      }
      else
      {
       this.iLastX = -1;
       this.iLastY = -1;
       boExit = false;
      }
     }
     else if(i==5 && j==4)
     {
      // Space bar, drawn nine cells wide from its anchor column.
      Rectangle rect = new Rectangle((j) * width,(i) * height,width*9-1,height- 1);
      g.FillRectangle(new System.Drawing.SolidBrush(bgColor), rect);
      g.DrawRectangle(new System.Drawing.Pen(this.ForeColor),rect);
      g.DrawString(szKeyString[i,j], this.KeyFont, new System.Drawing.SolidBrush(this.ForeColor), rect, strformat);
      j+=8;
     }
     else
     {
      // Ordinary one-cell key.
      Rectangle rect = new Rectangle((j) * width,(i) * height,width-1,height- 1);
      g.FillRectangle(new System.Drawing.SolidBrush(bgColor), rect);
      g.DrawRectangle(new System.Drawing.Pen(this.ForeColor),rect);
      g.DrawString(szKeyString[i,j], this.KeyFont, new System.Drawing.SolidBrush(this.ForeColor), rect, strformat);
     }

     if(boExit)return;
    }

    // The empty branches skip the background fill while a press or a last key is still recorded.
    // Only when both are cleared is the buffer wiped before the grid is drawn again.
    if(iCurrentX>-1 && iCurrentY>-1)
    {
    }
    else
    {
     if(iLastX>-1 && iLastY>-1)
     {
     }
     else
     {
      g.FillRectangle(new System.Drawing.SolidBrush(this.BackColor), new Rectangle(0,0,this.Width,this.Height));
      g.DrawRectangle(new System.Drawing.Pen(this.ForeColor), new Rectangle(0,0,this.Width-1,this.Height-1));
     }
    }

    // Mode highlights: the cells of an active modifier are filled white before the outlines and
    // labels are drawn over them. Left Shift covers two cells from column 0 of row 4, and right
    // Shift three cells from column 12.
    if(boShiftMode)
    {
     int[] iX = new int[] {0,12};
     int[] iY = new int[] {4,4};
     int[] iLength = new int[] {2,3};
     for(int k =0 ; k<iX.Length ; k++)
     {
      Rectangle rect = new Rectangle((iX[k]) * width,(iY[k]) * height,width*iLength[k]-1,height- 1);
      g.FillRectangle(new System.Drawing.SolidBrush(Color.White), rect);
     }
    }
    
    if(boCtrlMode)
    {
     int[] iX = new int[] {0,13};
     int[] iY = new int[] {5,5};
     int[] iLength = new int[] {2,2};
     for(int k =0 ; k<iX.Length ; k++)
     {
      Rectangle rect = new Rectangle((iX[k]) * width,(iY[k]) * height,width*iLength[k]-1,height- 1);
      g.FillRectangle(new System.Drawing.SolidBrush(Color.White), rect);
     }
    }

    if(boCapMode)
    {
     int[] iX = new int[] {0};
     int[] iY = new int[] {3};
     int[] iLength = new int[] {2};
     for(int k =0 ; k<iX.Length ; k++)
     {
      Rectangle rect = new Rectangle((iX[k]) * width,(iY[k]) * height,width*iLength[k]-1,height- 1);
      g.FillRectangle(new System.Drawing.SolidBrush(Color.White), rect);
     }
    }
 
    szKeyString = GetKeyString();
    // Outline-and-label pass. After a wide key, the column counter is advanced past its extra
    // cells so they are not drawn as separate keys. Example: at (5,4) j becomes 12, the loop
    // increments it to 13, and the right Ctrl is drawn next.
    for(int i =0 ; i<KEY_ROWS ; i++)
    {
     for(int j =0 ; j<KEY_COLS ; j++)
     {
      Rectangle rect = new Rectangle((j) * width,(i) * height,width-1,height- 1);
      if(
       (i==2 && j==0)||
       (i==3 && j==0) ||
       (i==4 && j==0) ||
       (i==5 && j==0) ||
       (i==0 && j==13) ||
       (i==1 && j==13) ||
       (i==3 && j==13) ||
       (i==5 && j==13))
      {
       // Two-cell key: this j++ plus the loop's own increment skips the second cell.
       rect = new Rectangle((j) * width,(i) * height,width*2-1,height- 1);
       g.DrawRectangle(new System.Drawing.Pen(this.ForeColor),rect);
       g.DrawString(szKeyString[i,j], this.KeyFont, new System.Drawing.SolidBrush(this.ForeColor), rect, strformat);
       j++;
      }
      else if(
       (i==4 && j==12) )
      {
       rect = new Rectangle((j) * width,(i) * height,width*3-1,height- 1);
       g.DrawRectangle(new System.Drawing.Pen(this.ForeColor),rect);
       g.DrawString(szKeyString[i,j], this.KeyFont, new System.Drawing.SolidBrush(this.ForeColor), rect, strformat);
       j+=2;
       j++;
      }
      else if(
       (i==5 && j==4) )
      {
       rect = new Rectangle((j) * width,(i) * height,width*9-1,height- 1);
       g.DrawRectangle(new System.Drawing.Pen(this.ForeColor),rect);
       g.DrawString(szKeyString[i,j], this.KeyFont, new System.Drawing.SolidBrush(this.ForeColor), rect, strformat);
       j+=8;
      }
      else
      {
       g.DrawRectangle(new System.Drawing.Pen(this.ForeColor),rect);
       g.DrawString(szKeyString[i,j], this.KeyFont, new System.Drawing.SolidBrush(this.ForeColor), rect, strformat);
      }
     }
    }

   #endregion
   }

   #region Keydown
   /// <summary>
   /// The checks run in order: mode keys first, then the sticky Shift, Ctrl and Caps toggles, then
   /// every other key. Each of the earlier branches returns before any ordinary key is sent.
   /// </summary>
   protected override void MouseUpSendKey(int i,int j)
   {
    #region NUMBER mode
    // (5,2) and (5,3), labelled Num and SDI, switch panels. If the parent is not a CustomKeyboard,
    // no key is sent.
    if(i==5 && j==2)
    {
     CustomKeyboard ctlKeyboard = this.Parent as CustomKeyboard;
     if(ctlKeyboard!=null)
     {
      ctlKeyboard.SetMode(CustomKeyboard.Mode.NUMBER);
      return;
     }
    }
    #endregion
    #region SDI mode
    else if(i==5 && j==3)
    {
     CustomKeyboard ctlKeyboard = this.Parent as CustomKeyboard;
     if(ctlKeyboard!=null)
     {
      ctlKeyboard.SetMode(CustomKeyboard.Mode.SDI);
      return;
     }
    }
    #endregion
    #region SHIFT MODE
    else if(
     (i==4 && j==0) ||
     (i==4 && j==1) ||
     (i==4 && j==14) ||
     (i==4 && j==13) ||
     (i==4 && j==12)
     )
    {
     // Only flips the sticky flag and sends nothing; the repaint triggered by OnMouseUp shows the
     // new state.
     this.boShiftMode = !this.boShiftMode;
     return;
    }
    #endregion
    #region CONTROL MODE
    else if(
     (i==5 && j==0) ||
     (i==5 && j==1) ||
     (i==5 && j==14) ||
     (i==5 && j==13)
     )
    {
     this.boCtrlMode = !this.boCtrlMode;
     return;
    }
    #endregion
    #region CAPITAL MODE
    else if(
     (i==3 && j==0) ||
     (i==3 && j==1)
     )
    {
     // Flips the local flag and toggles the system Caps Lock with a press and release. The next
     // DrawKeyboard rereads the real state.
     this.boCapMode = !this.boCapMode;
     CustomKeyboard.keybd_event(
      CustomKeyboard.VK_CAPITAL, // virtual-key 
      0,        // hardware scan code
      0,        // flags
      0);        // extra information
     CustomKeyboard.keybd_event(
      CustomKeyboard.VK_CAPITAL, // virtual-key 
      0,        // hardware scan code
      CustomKeyboard.KEYEVENTF_KEYUP,        // flags
      0);        // extra information
     return;
    }
    #endregion
    else
    {
    #region OTHER KEY
    // Shift goes down for the symbol row 0, and for any other key while sticky Shift is on, except
    // row 1, which always sends unshifted characters. Example: with Shift mode on, tapping (2,2)
    // sends Shift+Q.
    if(this.boShiftMode ||
     (i==0))
    {
     if(i!=1)
      CustomKeyboard.keybd_event(
       CustomKeyboard.VK_SHIFT, // virtual-key 
       0,        // hardware scan code
       0,        // flags
       0);        // extra information
    }
    // Ctrl is held around the key while sticky Ctrl is on. For example, tapping (4,4) then sends
    // Ctrl+C.
    if(boCtrlMode)
    {
     CustomKeyboard.keybd_event(
      CustomKeyboard.VK_CONTROL, // virtual-key 
      0,        // hardware scan code
      0,        // flags
      0);        // extra information
    }

    // Any in-range cell reaching this point, including the folded wide keys, sends its table code
    // between the modifier presses.
    if(i<KEY_MAP.GetLength(0) &&
     j<KEY_MAP.GetLength(1))
    {
     CustomKeyboard.keybd_event(
      KEY_MAP[i,j], // virtual-key 
      0,        // hardware scan code
      0,        // flags
      0);        // extra information

     CustomKeyboard.keybd_event(
      KEY_MAP[i,j], // virtual-key 
      0,        // hardware scan code
      CustomKeyboard.KEYEVENTF_KEYUP,        // flags
      0);        // extra information
    }


    // Modifiers are released under the same conditions that pressed them, after the key's own
    // release.
    if(this.boShiftMode ||
     (i==0))
    {
     if(i!=1)
      CustomKeyboard.keybd_event(
       CustomKeyboard.VK_SHIFT, // virtual-key 
       0,        // hardware scan code
       CustomKeyboard.KEYEVENTF_KEYUP,        // flags
       0);        // extra information
    }
    if(boCtrlMode)
    {
     CustomKeyboard.keybd_event(
      CustomKeyboard.VK_CONTROL, // virtual-key 
      0,        // hardware scan code
      CustomKeyboard.KEYEVENTF_KEYUP,        // flags
      0);        // extra information
    }
    #endregion
    // If a sticky modifier was active, clearing the last point makes the next paint redraw the
    // whole grid. That removes the mode highlight and restores the default labels.
    if(this.boShiftMode || this.boCtrlMode)
    {
     this.iLastX = -1;
     this.iLastY = -1;
    }
    // Sticky modifiers last for one key only.
    this.boShiftMode = false;
    this.boCtrlMode = false;
    }
   }
   #endregion
  }

  //MODE
  public enum Mode
  {
   /// <summary>
   /// Passed to SetMode; each value selects one of the three panels.
   /// </summary>
   ALPHA = 0x0,
   NUMBER = 0x1,
   SDI = 0x2
  }

  //Keyboard Panel
  private AlphaKeyboardPanel pnlAlphaKeyboard;
  /// <summary>
  /// Public field. It receives the injected keystrokes because each panel gives it focus on
  /// mouse-down.
  /// </summary>
  public TextBox TextBox;
  private NumberKeyboardPanel pnlNumberKeyboard;
  private SDIKeyboardPanel pnlSDIKeyboard;
  

  /// <summary> 
  /// Required designer variable.
  /// </summary>
  private System.ComponentModel.IContainer components;
    
  /// <summary>
  /// Builds the child controls, then applies non-password mode.
  /// </summary>
  public CustomKeyboard()
  {
   // This call is required by the Windows.Forms Designer.
   InitializeComponent();

   // Replaces the '*' PasswordChar set in InitializeComponent. With the designer height of 178
   // pixels, this makes the TextBox 178/3 = 59 pixels tall.
   SetPasswordMode(false);
  }

  #region Dispose
  /// <summary> 
  /// Clean up any resources being used.
  /// </summary>
  protected override void Dispose( bool disposing )
  {
   if( disposing )
   {
    if(components != null)
    {
     components.Dispose();
    }
   }
   base.Dispose( disposing );
  }
  #endregion

  #region InitializeComponent
  /// <summary> 
  /// Required method for Designer support - do not modify 
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
  {
   this.TextBox = new System.Windows.Forms.TextBox();
   this.pnlAlphaKeyboard = new Toolbox.CustomKeyboard.AlphaKeyboardPanel();
   this.pnlNumberKeyboard = new Toolbox.CustomKeyboard.NumberKeyboardPanel();
   this.pnlSDIKeyboard = new Toolbox.CustomKeyboard.SDIKeyboardPanel();
   this.SuspendLayout();
   // 
   // TextBox
   //
   this.TextBox.AcceptsReturn = true;
   this.TextBox.AcceptsTab = true;
   this.TextBox.Dock = DockStyle.Top;
   this.TextBox.Location = new System.Drawing.Point(0, 0);
   this.TextBox.MaxLength = 10000;
   this.TextBox.Name = "TextBox";
   this.TextBox.PasswordChar = '*';
   this.TextBox.ScrollBars = ScrollBars.Both;
   this.TextBox.Size = new System.Drawing.Size(325, 23);
   this.TextBox.TabIndex = 0;
   this.TextBox.TextChanged += new EventHandler(TextBox_TextChanged);
   // 
   // pnlAlphaKeyboard
   // 
   this.pnlAlphaKeyboard.Dock = DockStyle.Fill;
   this.pnlAlphaKeyboard.Location = new System.Drawing.Point(0, 23);
   this.pnlAlphaKeyboard.Name = "pnlAlphaKeyboard";
   this.pnlAlphaKeyboard.Size = new System.Drawing.Size(325, 155);
   this.pnlAlphaKeyboard.Click+=new EventHandler(pnlKeyboard_Click);
   this.pnlAlphaKeyboard.MouseDown+=new MouseEventHandler(KeyboardMouseDown);
   this.pnlAlphaKeyboard.MouseUp+=new MouseEventHandler(KeyboardMouseUp);

   // 
   // pnlNumberKeyboard
   //
   this.pnlNumberKeyboard.Dock = DockStyle.Fill;
   this.pnlNumberKeyboard.Location = new System.Drawing.Point(0, 23);
   this.pnlNumberKeyboard.Name = "pnlNumberKeyboard";
   this.pnlNumberKeyboard.Size = new System.Drawing.Size(325, 155);
   this.pnlNumberKeyboard.MouseDown+=new MouseEventHandler(KeyboardMouseDown);
   this.pnlNumberKeyboard.MouseUp+=new MouseEventHandler(KeyboardMouseUp);

   // 
   // pnlSDIKeyboard
   //
   this.pnlSDIKeyboard.Dock = DockStyle.Fill;
   this.pnlSDIKeyboard.Location = new System.Drawing.Point(0, 23);
   this.pnlSDIKeyboard.Name = "pnlSDIKeyboard";
   this.pnlSDIKeyboard.Size = new System.Drawing.Size(325, 155);
   this.pnlSDIKeyboard.MouseDown+=new MouseEventHandler(KeyboardMouseDown);
   this.pnlSDIKeyboard.MouseUp+=new MouseEventHandler(KeyboardMouseUp);

   // 
   // Keyboard
   // 
   this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
   this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
   this.Controls.Add(this.pnlAlphaKeyboard);
   this.Controls.Add(this.pnlNumberKeyboard);
   this.Controls.Add(this.pnlSDIKeyboard);
   this.Controls.Add(this.TextBox);

   this.Name = "CustomKeyboard";
   this.Size = new System.Drawing.Size(325, 178);
   this.ResumeLayout(false);
  }
  #endregion

  /// <summary>
  /// Backing delegate for CustomTextChanged; it is null while nothing is subscribed.
  /// </summary>
  private EventHandler customTextChanged;


  #region Event Register
  public event EventHandler CustomTextChanged
  {
   // Synchronized add and remove lock the instance, so concurrent subscriptions do not lose each
   // other's handlers.
   [MethodImpl(MethodImplOptions.Synchronized)]
   add { customTextChanged += value; }
   [MethodImpl(MethodImplOptions.Synchronized)]
   remove { customTextChanged -= value; }
  }
  #endregion

  #region On Text Change Event
  protected virtual void OnTextChangedEvent(EventArgs e)
  {
   // Raised with this control as the sender rather than the inner TextBox.
   if (customTextChanged != null) customTextChanged(this, e);
  }
  #endregion

  #region Set Password Mode
  /// <summary>
  /// true gives masked, single-line input. false gives unmasked, multiline input sized to a third
  /// of the control's current height.
  /// </summary>
  public void SetPasswordMode(bool boPassword)
  {
   if(boPassword)
   {
    TextBox.PasswordChar = '*';
    TextBox.Multiline = false;
   }
   else
   {
    TextBox.PasswordChar = '\0';
    TextBox.Multiline = true;
    TextBox.Height = this.Height/3;
   }
  }
  #endregion

  #region MOUSE DOWN / MOUSE UP
  private void KeyboardMouseDown(object sender,MouseEventArgs e)
  {
   // Focusing the TextBox on every press makes the keystrokes from keybd_event arrive there, since
   // synthesized keys go to the focused window.
   this.TextBox.Focus();
  }
  private void KeyboardMouseUp(object sender,MouseEventArgs e)
  {
  }
  #endregion

  #region Set Mode
  /// <summary>
  /// Hides all panels first, so at most one is visible afterwards. Init clears the chosen panel's
  /// press state so its next paint draws the full grid. A value outside the enum leaves all three
  /// panels hidden.
  /// </summary>
  public void SetMode(Mode m)
  {
   this.pnlAlphaKeyboard.Visible = false;
   this.pnlNumberKeyboard.Visible = false;
   this.pnlSDIKeyboard.Visible = false;

   switch(m)
   {
    case Mode.ALPHA:
     this.pnlAlphaKeyboard.Init();
     this.pnlAlphaKeyboard.Visible = true;
     break;
    case Mode.NUMBER:
     this.pnlNumberKeyboard.Init();
     this.pnlNumberKeyboard.Visible = true;
     break;
    case Mode.SDI:
     this.pnlSDIKeyboard.Init();
     this.pnlSDIKeyboard.Visible = true;
     break;
   }
  }
  #endregion

  #region Clear Control Key
  public void ClearControlKey()
  {
   // Sends only a Ctrl release, with no matching press, so a Ctrl still registered as held is let
   // go.
   keybd_event(CustomKeyboard.VK_CONTROL, 
    0, 
    CustomKeyboard.KEYEVENTF_KEYUP, 
    0); 
  }
  #endregion

  #region pnlKeyboard Event
  private void pnlKeyboard_Click(object sender, EventArgs e)
  {
  }
  #endregion

  #region On Text Change
  private void TextBox_TextChanged(object sender, EventArgs e)
  {
   // Forwards the TextBox's change notification to CustomTextChanged subscribers.
   this.OnTextChangedEvent(e);
  }
  #endregion
 }
}
