/* Plain stand-in for the two GDI32 entry points the library calls (GdiNative.SelectObject and
   DeleteObject in TextGeometryAndMathHelpers.cs), which Mono does not have. There is no device context here: it draws
   nothing. SelectObject keeps the object last selected, one for all contexts, and returns the one
   selected before, as the real call returns the previous object's handle. DeleteObject frees
   nothing (Mono's font handle belongs to its Font) and answers whether an object was handed in. */
#include <stdint.h>

static void *selected;

void *SelectObject(void *hdc, void *gdi_object)
{
    void *previous = selected;
    (void)hdc;
    selected = gdi_object;
    return previous;
}

int32_t DeleteObject(void *gdi_object)
{
    return gdi_object != 0;
}
