/* Stand-in for Windows' user32.dll: each function forwards to a handler the managed side (stubs/User32StandIn.cs) registers; none registered gives 0. */
#include <stdint.h>

#define FORWARD(ret, name, params, args) \
	static ret (*name##_handler) params; \
	void name##SetHandler(ret (*handler_) params) { name##_handler = handler_; } \
	ret name params { return name##_handler ? name##_handler args : 0; }

FORWARD(intptr_t, SendMessage, (intptr_t hwnd, intptr_t msg, intptr_t wParam, intptr_t lParam), (hwnd, msg, wParam, lParam))
FORWARD(int, GetWindowPlacement, (intptr_t hwnd, void *placement), (hwnd, placement))
FORWARD(int, EnumWindows, (void *callback, intptr_t lParam), (callback, lParam))
FORWARD(int, EnumChildWindows, (intptr_t parent, void *callback, intptr_t lParam), (parent, callback, lParam))
FORWARD(int, GetClassName, (intptr_t hwnd, char *name, int maxCount), (hwnd, name, maxCount))
FORWARD(int, GetWindowText, (intptr_t hwnd, char *text, int maxCount), (hwnd, text, maxCount))
FORWARD(unsigned int, RegisterWindowMessage, (const char *name), (name))
FORWARD(int, GetWindowRect, (intptr_t hwnd, void *rect), (hwnd, rect))
FORWARD(unsigned int, GetWindowThreadProcessId, (intptr_t hwnd, unsigned int *processId), (hwnd, processId))

/* Lets the managed side call the callback EnumWindows / EnumChildWindows were given. */
int CallEnumProc(int (*callback)(intptr_t, intptr_t), intptr_t hwnd, intptr_t lParam) { return callback(hwnd, lParam); }
