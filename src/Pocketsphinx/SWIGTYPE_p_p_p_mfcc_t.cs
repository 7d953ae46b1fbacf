/*
 * Wraps a native pointer so binding code can carry it between native calls without reading it.
 */
namespace Pocketsphinx {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_p_p_mfcc_t {
  internal SWIGTYPE_p_p_p_mfcc_t(IntPtr cPtr, bool futureUse) {
    // HandleRef keeps this wrapper alive while a native call uses the pointer.
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_p_mfcc_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_p_mfcc_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  private HandleRef swigCPtr;
}

}
