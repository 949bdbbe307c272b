/* Plain stand-in for the one GDI32 entry point the library calls (GdiNative.SelectObject in
   Slam.om.cs), which Mono does not have. There is no device context here: it draws nothing. It
   keeps the object last selected, one for all contexts, and returns the one selected before, as
   the real call returns the previous object's handle. */
#include <stdint.h>

static void *selected;

void *SelectObject(void *hdc, void *gdi_object)
{
    void *previous = selected;
    (void)hdc;
    selected = gdi_object;
    return previous;
}
