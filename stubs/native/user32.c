/* Stand-in for the user32.dll window calls that Protect makes: it keeps each window's enabled
 * and shown state, answers IsWindowVisible from it, and prints each change
 * on standard error. The focused window is the host's one window, handle 1. */
#include <stdint.h>
#include <stdio.h>

#define MAX_WINDOWS 64
#define HOST_WINDOW 1

static int disabled[MAX_WINDOWS];
static int hidden[MAX_WINDOWS];

static int known(intptr_t window)
{
    return window > 0 && window < MAX_WINDOWS;
}

intptr_t GetFocus(void)
{
    return HOST_WINDOW;
}

intptr_t GetAncestor(intptr_t window, uint32_t flags)
{
    return window;
}

intptr_t SetFocus(intptr_t window)
{
    fprintf(stderr, "user32: SetFocus %ld\n", (long)window);
    return HOST_WINDOW;
}

int32_t EnableWindow(intptr_t window, int32_t enable)
{
    int was_disabled;
    if (!known(window))
        return 0;
    was_disabled = disabled[window];
    disabled[window] = !enable;
    fprintf(stderr, "user32: EnableWindow %ld %s\n", (long)window, enable ? "enabled" : "disabled");
    return was_disabled;
}

int32_t ShowWindow(intptr_t window, int32_t command)
{
    int was_visible;
    if (!known(window))
        return 0;
    was_visible = !hidden[window];
    hidden[window] = command == 0;
    fprintf(stderr, "user32: ShowWindow %ld %s\n", (long)window, command == 0 ? "hidden" : "shown");
    return was_visible;
}

int32_t IsWindowVisible(intptr_t window)
{
    return known(window) && !hidden[window];
}
