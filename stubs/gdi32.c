/* Plain stand-in for the one GDI32 entry point the library calls (GdiNative.SelectObject in
   Slam.om.cs), which Mono does not have. There is no device context here: it draws nothing and
   answers whether an object was handed in, as the real call's success flag. */
#include <stdint.h>

int32_t SelectObject(void *hdc, void *gdi_object)
{
    (void)hdc;
    return gdi_object != 0;
}
