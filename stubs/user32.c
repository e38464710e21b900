/*
 * Stand-in for user32.dll (the Windows window manager) for WindowManager's four calls: it keeps one
 * window's state and prints what the window does to standard output.
 */
#include <stdio.h>

#define GWL_STYLE -16
#define SWP_NOSIZE 0x0001
#define SWP_NOMOVE 0x0002
#define SWP_SHOWWINDOW 0x0040
#define SWP_HIDEWINDOW 0x0080

static struct
{
	int visible;
	int minimized;
	int style;
	int x, y, width, height;
} window = { 1, 0, 0, 0, 0, 0, 0 };

static int is_window(void *hwnd)
{
	return hwnd == (void *)&window;
}

static void say(const char *what)
{
	printf("window: %s\n", what);
	fflush(stdout);
}

void *GetActiveWindow(void)
{
	return (void *)&window;
}

/* Returns nonzero when the window was visible before the call, as Windows does. */
int ShowWindow(void *hwnd, int nCmdShow)
{
	int was_visible;

	if (!is_window(hwnd))
		return 0;
	was_visible = window.visible;
	switch (nCmdShow)
	{
	case 0: /* SW_HIDE */
		window.visible = 0;
		say("hidden");
		break;
	case 2: /* SW_SHOWMINIMIZED */
	case 6: /* SW_MINIMIZE */
	case 7: /* SW_SHOWMINNOACTIVE */
	case 11: /* SW_FORCEMINIMIZE */
		window.visible = 1;
		window.minimized = 1;
		say("minimized");
		break;
	default:
		window.visible = 1;
		window.minimized = 0;
		say("shown");
		break;
	}
	return was_visible;
}

/* Returns the value the window had before, as Windows does. */
void *SetWindowLong(void *hwnd, int index, int value)
{
	int previous;

	if (!is_window(hwnd))
		return (void *)0;
	if (index != GWL_STYLE)
	{
		printf("window: long %d %d\n", index, value);
		fflush(stdout);
		return (void *)0;
	}
	previous = window.style;
	window.style = value;
	printf("window: style %d\n", value);
	fflush(stdout);
	return (void *)(long)previous;
}

int SetWindowPos(void *hWnd, int after, int x, int y, int cx, int cy, unsigned flags)
{
	(void)after;
	if (!is_window(hWnd))
		return 0;
	if (!(flags & SWP_NOMOVE))
	{
		window.x = x;
		window.y = y;
	}
	if (!(flags & SWP_NOSIZE))
	{
		window.width = cx;
		window.height = cy;
	}
	printf("window: at %d,%d size %dx%d\n", window.x, window.y, window.width, window.height);
	fflush(stdout);
	if ((flags & SWP_SHOWWINDOW) && !window.visible)
	{
		window.visible = 1;
		say("shown");
	}
	else if ((flags & SWP_HIDEWINDOW) && window.visible)
	{
		window.visible = 0;
		say("hidden");
	}
	return 1;
}
