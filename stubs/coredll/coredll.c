/*
 * Stand-in for the datalogger's Windows CE coredll.dll and the hardware behind its stream drivers,
 * built as libcoredll.so for Mono's DllImport("coredll.dll"). It exports only the calls the code
 * makes, with the signatures its DllImports declare (strings as UTF-8 char*, BOOL as a 4-byte int):
 *  - device manager: ActivateDeviceEx, DeactivateDevice, GetLastError;
 *  - stream drivers: CreateFile ("I2C1:" and "SCX1:" only), DeviceIoControl, CloseHandle;
 *  - keyboard: keybd_event (injected into the X display with XTest), GetKeyState (caps lock);
 *  - shell: FindWindowW (there is no CE shell window, so 0), IsWindowVisible, ShowWindow,
 *    SystemParametersInfo.
 * "I2C1:" is the logger's I2C bus with the supervisor at 0x30 (PCB type at register 0x4D, from
 * COREDLL_PCB_TYPE, 0 = F6 by default; COM1-COM3 power and driver at 0x31-0x33) and two SC16IS752
 * dual UARTs at 0x48 and 0x49. Each UART channel's SDI-12 line is the file named by the environment
 * variable COREDLL_UART_<address>_<channel> (for example COREDLL_UART_0x48_0=/dev/pts/5): bytes
 * sent go out on it and come back into the channel's own receive FIFO (a one-wire bus), and bytes
 * arriving on it fill the receive FIFO. "SCX1:" sends SDI-12 commands and data on those channels.
 */
#include <X11/Xlib.h>
#include <X11/extensions/XTest.h>
#include <X11/keysym.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

#define INVALID_HANDLE_VALUE (-1)
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_GEN_FAILURE 31
#define ERROR_INVALID_PARAMETER 87

#define CTL_CODE(type, function, method, access) (((type) << 16) | ((access) << 14) | ((function) << 2) | (method))
#define IOCTL_I2C_READ CTL_CODE(5, 0x800, 0, 1)
#define IOCTL_I2C_WRITE CTL_CODE(5, 0x801, 0, 2)
#define IOCTL_I2C_TRANSFERT_RATE CTL_CODE(5, 0x802, 0, 2)
#define IOCTL_SCX_SEND_SDI CTL_CODE(0x1b, 0x80A, 0, 2)
#define IOCTL_SCX_SEND_DATA CTL_CODE(0x1b, 0x810, 0, 2)

#define I2C_HANDLE 0x12C1
#define SCX_HANDLE 0x5C1

/* Layouts as I2C.cs and SCX.cs declare them. */
typedef struct { int32_t dwDeviceAddr, dwRegAddress, eAddressSize, dwBufferSize; uint8_t *pBuffer; int32_t bDisableInterrupt; } I2CIOCTL_WRITE;
typedef struct { int32_t dwDeviceAddr, dwRegAddress, eAddressSize, bDisableInterrupt; } I2CIOCTL_READ;
typedef struct { uint8_t i2cAddr, chNum; uint8_t *pData; uint32_t dwData; } SEND_DATA_CMD;
typedef struct { uint8_t enableBreak, i2cAddr, chNum; uint8_t *pSDICmd; uint32_t dwSDICmd; } SEND_SDI_DATA;

/* SC16IS752 registers */
enum { RHR = 0, THR = 0, IER = 1, FCR = 2, IIR = 2, LCR = 3, MCR = 4, LSR = 5, TXLVL = 8, RXLVL = 9,
       IODIR = 0x0A, IOSTATE = 0x0B, IOINTENA = 0x0C, IOCONTROL = 0x0E };
#define FIFO_SIZE 64
#define BUFFER_SIZE 4096

typedef struct {
    uint8_t regs[16];      /* general register set */
    uint8_t dll, dlh, efr, xonxoff[4];
    uint8_t rx[BUFFER_SIZE];
    int rxHead, rxCount;
    int link;              /* file descriptor of the SDI-12 line, negative while none is open */
} Channel;

typedef struct {
    uint8_t address;
    Channel ch[2];
    uint8_t iodir, iostate, iointena, iocontrol;
} Uart;

static pthread_mutex_t s_lock = PTHREAD_MUTEX_INITIALIZER;
static int s_lastError;
static Uart s_uarts[2] = { { .address = 0x48, .ch = { { .link = -1 }, { .link = -1 } } },
                           { .address = 0x49, .ch = { { .link = -1 }, { .link = -1 } } } };
static uint16_t s_comStatus[3]; /* COM1-COM3: bit 0 power on, bit 1 driver on */
static uintptr_t s_nextDevice = 0x1000;

int GetLastError(void) { return s_lastError; }

static int Fail(int error) { s_lastError = error; return 0; }

/* ---------------------------------------------------------------- device manager */

void *ActivateDeviceEx(const char *devKey, void *regEnts, uint32_t regEntCount, void *param)
{
    (void)devKey; (void)regEnts; (void)regEntCount; (void)param;
    return (void *)(s_nextDevice++);
}

int DeactivateDevice(void *device) { return device != NULL ? 1 : Fail(ERROR_INVALID_HANDLE); }

/* ---------------------------------------------------------------- UART channels */

static Uart *FindUart(int address)
{
    for (int i = 0; i < 2; i++)
        if (s_uarts[i].address == address)
            return &s_uarts[i];
    return NULL;
}

static int Link(Uart *uart, int ch)
{
    Channel *c = &uart->ch[ch];
    if (c->link < 0) { /* not open yet, or the file was not there: look again */
        char name[64];
        snprintf(name, sizeof name, "COREDLL_UART_0x%02X_%d", uart->address, ch);
        const char *path = getenv(name);
        c->link = path ? open(path, O_RDWR | O_NOCTTY | O_NONBLOCK) : -1;
        if (c->link >= 0 && isatty(c->link)) {
            struct termios tio;
            tcgetattr(c->link, &tio);
            cfmakeraw(&tio);
            tcsetattr(c->link, TCSANOW, &tio);
        }
    }
    return c->link;
}

/* Closes a line that has gone away; the next use opens the file the setting names again. */
static void Unlink(Channel *c)
{
    close(c->link);
    c->link = -1;
}

static void Receive(Channel *c, uint8_t b)
{
    if (c->rxCount < BUFFER_SIZE) {
        c->rx[(c->rxHead + c->rxCount) % BUFFER_SIZE] = b;
        c->rxCount++;
    }
}

/* Moves what has arrived on the line into the receive FIFO. */
static void Pump(Uart *uart, int ch)
{
    Channel *c = &uart->ch[ch];
    int fd = Link(uart, ch);
    uint8_t buffer[256];
    while (fd >= 0 && c->rxCount < FIFO_SIZE) {
        ssize_t n = read(fd, buffer, (size_t)(FIFO_SIZE - c->rxCount));
        if (n == 0 || (n < 0 && errno != EAGAIN)) /* hung up, or failed */
            Unlink(c);
        if (n <= 0)
            break;
        for (ssize_t i = 0; i < n; i++)
            Receive(c, buffer[i]);
    }
}

/* Sends bytes on the line; the one-wire bus also echoes them into the channel's own FIFO. */
static void Transmit(Uart *uart, int ch, const uint8_t *data, size_t count, int sendBreak)
{
    int fd = Link(uart, ch);
    if (fd >= 0) {
        if (sendBreak && isatty(fd))
            tcsendbreak(fd, 0);
        size_t sent = 0;
        while (sent < count) {
            ssize_t n = write(fd, data + sent, count - sent);
            if (n > 0) {
                sent += (size_t)n;
            } else if (errno == EAGAIN) {
                usleep(1000);
            } else {
                Unlink(&uart->ch[ch]);
                break;
            }
        }
    }
    for (size_t i = 0; i < count; i++)
        Receive(&uart->ch[ch], data[i]);
}

static uint8_t *Register(Uart *uart, int ch, int reg)
{
    Channel *c = &uart->ch[ch];
    uint8_t lcr = c->regs[LCR];
    if (lcr == 0xBF && reg == 2) return &c->efr;
    if (lcr == 0xBF && reg >= 4) return &c->xonxoff[reg - 4];
    if ((lcr & 0x80) && reg == 0) return &c->dll;
    if ((lcr & 0x80) && reg == 1) return &c->dlh;
    switch (reg) {
    case IODIR: return &uart->iodir;
    case IOSTATE: return &uart->iostate;
    case IOINTENA: return &uart->iointena;
    case IOCONTROL: return &uart->iocontrol;
    }
    return &c->regs[reg & 0x0F];
}

static uint8_t UartRead(Uart *uart, int ch, int reg)
{
    Channel *c = &uart->ch[ch];
    uint8_t lcr = c->regs[LCR];
    int general = (lcr & 0x80) == 0;
    Pump(uart, ch);
    if (general && reg == RHR) {
        if (c->rxCount == 0)
            return 0;
        uint8_t b = c->rx[c->rxHead];
        c->rxHead = (c->rxHead + 1) % BUFFER_SIZE;
        c->rxCount--;
        return b;
    }
    if (reg == LSR)
        return (uint8_t)(0x60 | (c->rxCount > 0 ? 0x01 : 0x00));
    if (reg == RXLVL)
        return (uint8_t)(c->rxCount > FIFO_SIZE ? FIFO_SIZE : c->rxCount);
    if (reg == TXLVL)
        return FIFO_SIZE;
    if (general && reg == IIR)
        return 0x01;
    return *Register(uart, ch, reg);
}

static void UartWrite(Uart *uart, int ch, int reg, const uint8_t *data, int count)
{
    Channel *c = &uart->ch[ch];
    int general = (c->regs[LCR] & 0x80) == 0;
    if (general && reg == THR) {
        Transmit(uart, ch, data, (size_t)count, 0);
        return;
    }
    uint8_t value = data[count - 1];
    if (general && reg == FCR) {
        if (value & 0x02)
            c->rxHead = c->rxCount = 0;
        c->regs[FCR] = value & 0xF9;
        return;
    }
    if (reg == IOCONTROL && (value & 0x08)) { /* software reset */
        for (int i = 0; i < 2; i++) {
            memset(uart->ch[i].regs, 0, sizeof uart->ch[i].regs);
            uart->ch[i].regs[LCR] = 0x1D;
            uart->ch[i].rxHead = uart->ch[i].rxCount = 0;
        }
        uart->iodir = uart->iostate = uart->iointena = 0;
        uart->iocontrol = value & ~0x08;
        return;
    }
    *Register(uart, ch, reg) = value;
}

/* ---------------------------------------------------------------- the supervisor at 0x30 */

#define SUPERVISOR 0x30
enum { POWER_ON = 1, DRIVER_ON = 2 };

static int SupervisorRead(int reg, uint8_t *out, int count)
{
    uint16_t value;
    if (reg == 0x4D) {
        const char *pcb = getenv("COREDLL_PCB_TYPE");
        value = (uint16_t)(pcb ? atoi(pcb) : 0);
    } else if (reg >= 0x31 && reg <= 0x33) {
        value = s_comStatus[reg - 0x31];
    } else {
        return Fail(ERROR_INVALID_PARAMETER);
    }
    for (int i = 0; i < count; i++)
        out[i] = i < 2 ? (uint8_t)(value >> (8 * i)) : 0;
    return 1;
}

static int SupervisorWrite(int reg, const uint8_t *data, int count)
{
    if (reg < 0x31 || reg > 0x33 || count < 1)
        return Fail(ERROR_INVALID_PARAMETER);
    uint16_t *status = &s_comStatus[reg - 0x31];
    switch (data[0]) {
    case '+': *status |= POWER_ON; break;
    case '-': *status &= ~POWER_ON; break;
    case 'E': *status |= DRIVER_ON; break;
    case 'D': *status &= ~DRIVER_ON; break;
    default: return Fail(ERROR_INVALID_PARAMETER);
    }
    return 1;
}

/* ---------------------------------------------------------------- the I2C bus */

static int I2CTransfer(int deviceAddr8, int subAddress, uint8_t *buffer, int count, int write)
{
    int address = deviceAddr8 >> 1;
    if (count < 1 || buffer == NULL)
        return Fail(ERROR_INVALID_PARAMETER);
    if (address == SUPERVISOR)
        return write ? SupervisorWrite(subAddress, buffer, count) : SupervisorRead(subAddress, buffer, count);
    Uart *uart = FindUart(address);
    if (uart == NULL)
        return Fail(ERROR_GEN_FAILURE); /* no device answers at that address */
    int reg = (subAddress >> 3) & 0x0F, ch = (subAddress >> 1) & 0x01;
    if (write)
        UartWrite(uart, ch, reg, buffer, count);
    else
        for (int i = 0; i < count; i++)
            buffer[i] = UartRead(uart, ch, reg);
    return 1;
}

static int ScxSend(int i2cAddr, int ch, const uint8_t *data, uint32_t count, int sendBreak)
{
    Uart *uart = FindUart(i2cAddr);
    if (uart == NULL || ch > 1 || (data == NULL && count > 0))
        return Fail(ERROR_INVALID_PARAMETER);
    Transmit(uart, ch, data, count, sendBreak);
    return 1;
}

/* ---------------------------------------------------------------- stream driver calls */

int CreateFile(const char *name, int access, int share, void *security, int disposition, int flags, int templateFile)
{
    (void)access; (void)share; (void)security; (void)disposition; (void)flags; (void)templateFile;
    if (name != NULL && strcmp(name, "I2C1:") == 0) return I2C_HANDLE;
    if (name != NULL && strcmp(name, "SCX1:") == 0) return SCX_HANDLE;
    s_lastError = ERROR_FILE_NOT_FOUND;
    return INVALID_HANDLE_VALUE;
}

int CloseHandle(int handle)
{
    return handle == I2C_HANDLE || handle == SCX_HANDLE ? 1 : Fail(ERROR_INVALID_HANDLE);
}

int DeviceIoControl(int handle, int code, void *in, int inSize, void *out, int outSize, int *bytesReturned, int overlapped)
{
    (void)overlapped;
    int ok;
    pthread_mutex_lock(&s_lock);
    if (bytesReturned)
        *bytesReturned = 0;
    if (handle == I2C_HANDLE && code == IOCTL_I2C_TRANSFERT_RATE) {
        ok = in != NULL && inSize >= (int)sizeof(int32_t) ? 1 : Fail(ERROR_INVALID_PARAMETER);
    } else if (handle == I2C_HANDLE && code == IOCTL_I2C_READ && inSize >= (int)sizeof(I2CIOCTL_READ)) {
        I2CIOCTL_READ *r = in;
        ok = I2CTransfer(r->dwDeviceAddr, r->dwRegAddress, out, outSize, 0);
        if (ok && bytesReturned)
            *bytesReturned = outSize;
    } else if (handle == I2C_HANDLE && code == IOCTL_I2C_WRITE && inSize >= (int)sizeof(I2CIOCTL_WRITE)) {
        I2CIOCTL_WRITE *w = in;
        ok = I2CTransfer(w->dwDeviceAddr, w->dwRegAddress, w->pBuffer, w->dwBufferSize, 1);
    } else if (handle == SCX_HANDLE && code == IOCTL_SCX_SEND_SDI && inSize >= (int)sizeof(SEND_SDI_DATA)) {
        SEND_SDI_DATA *s = in;
        ok = ScxSend(s->i2cAddr, s->chNum, s->pSDICmd, s->dwSDICmd, s->enableBreak);
    } else if (handle == SCX_HANDLE && code == IOCTL_SCX_SEND_DATA && inSize >= (int)sizeof(SEND_DATA_CMD)) {
        SEND_DATA_CMD *s = in;
        ok = ScxSend(s->i2cAddr, s->chNum, s->pData, s->dwData, 0);
    } else {
        ok = Fail(handle == I2C_HANDLE || handle == SCX_HANDLE ? ERROR_INVALID_PARAMETER : ERROR_INVALID_HANDLE);
    }
    pthread_mutex_unlock(&s_lock);
    return ok;
}

/* ---------------------------------------------------------------- keyboard */

static Display *s_display;

static KeySym KeySymFor(uint8_t vk)
{
    if (vk >= 'A' && vk <= 'Z') return XK_a + (vk - 'A');
    if (vk >= '0' && vk <= '9') return XK_0 + (vk - '0');
    switch (vk) {
    case 0x08: return XK_BackSpace;
    case 0x09: return XK_Tab;
    case 0x0D: return XK_Return;
    case 0x10: case 0xA0: return XK_Shift_L;
    case 0xA1: return XK_Shift_R;
    case 0x11: case 0xA2: return XK_Control_L;
    case 0xA3: return XK_Control_R;
    case 0x14: return XK_Caps_Lock;
    case 0x20: return XK_space;
    case 0x2E: return XK_Delete;
    case 0x6B: return XK_KP_Add;
    case 0x6D: return XK_KP_Subtract;
    case 0x6E: return XK_KP_Decimal;
    case 0x70: return XK_F1;
    case 0x71: return XK_F2;
    case 0xBA: return XK_semicolon;
    case 0xBB: return XK_equal;
    case 0xBC: return XK_comma;
    case 0xBD: return XK_minus;
    case 0xBE: return XK_period;
    case 0xBF: return XK_slash;
    case 0xC0: return XK_grave;
    case 0xDB: return XK_bracketleft;
    case 0xDC: return XK_backslash;
    case 0xDD: return XK_bracketright;
    case 0xDE: return XK_apostrophe;
    }
    return NoSymbol;
}

static Display *OpenDisplay(void)
{
    if (s_display == NULL)
        s_display = XOpenDisplay(NULL);
    return s_display;
}

void keybd_event(uint8_t vk, uint8_t scan, int flags, int extraInfo)
{
    (void)scan; (void)extraInfo;
    KeySym sym = KeySymFor(vk);
    Display *display = OpenDisplay();
    if (display == NULL || sym == NoSymbol)
        return;
    KeyCode code = XKeysymToKeycode(display, sym);
    if (code == 0)
        return;
    XTestFakeKeyEvent(display, code, (flags & 0x0002) ? False : True, CurrentTime);
    XFlush(display);
}

int GetKeyState(int vk)
{
    Display *display = OpenDisplay();
    if (vk != 0x14 || display == NULL)
        return 0;
    Window root, child;
    int rootX, rootY, x, y;
    unsigned int mask = 0;
    XQueryPointer(display, DefaultRootWindow(display), &root, &child, &rootX, &rootY, &x, &y, &mask);
    return (mask & LockMask) ? 1 : 0;
}

/* ---------------------------------------------------------------- shell windows */

void *FindWindowW(const char *className, const char *windowName) { (void)className; (void)windowName; return NULL; }
int IsWindowVisible(void *window) { (void)window; return 0; }
int ShowWindow(void *window, unsigned int command) { (void)window; (void)command; return 0; }
int SystemParametersInfo(unsigned int action, unsigned int param, void *rect, unsigned int winIni)
{
    (void)action; (void)param; (void)rect; (void)winIni;
    return 1;
}
