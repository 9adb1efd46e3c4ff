using System;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Quavoza.ARSCLib
{
  /// <summary>
  /// This is the primary class definition for communicating with the ARSC library,
  /// which provides access to audio devices for input and output.
  /// </summary>
  public class ARSC
  {
    /// <summary>
    /// Each EntryPoint uses the stdcall-decorated export name, where the number after @ is the
    /// total bytes of arguments. Here it is 4 + 4 + 4 = 12. Any change to this signature must keep
    /// that suffix matching, or the export will not be found.
    /// </summary>
    [DllImport("arsc.dll", EntryPoint = "_ar_dev_name@12")]
    public extern static int ar_dev_name(int dev, byte[] name, int len);
    /// <summary>
    /// The message is written into the caller's byte array, and len should not exceed that array's
    /// length. Twelve bytes cover code, array pointer and len.
    /// </summary>
    [DllImport("arsc.dll", EntryPoint = "_ar_err_msg@12")]
    public extern static int ar_err_msg(int code, byte[] message, int len);
    /// <summary>
    /// Four bytes for the single flags argument. The ARSC_PREF_* constants below are candidate
    /// values for it.
    /// </summary>
    [DllImport("arsc.dll", EntryPoint = "_ar_find_dev@4")]
    public extern static int ar_find_dev(int flags);
    /// <summary>
    /// The name is marshalled as an ANSI string by default, so characters outside the system code
    /// page do not reach the library intact.
    /// </summary>
    [DllImport("arsc.dll", EntryPoint = "_ar_find_dev_name@4")]
    public extern static int ar_find_dev_name(string name);
    /// <summary>
    /// The rate comes back as a double, while the decorated size counts only the 4-byte device
    /// index.
    /// </summary>
    [DllImport("arsc.dll", EntryPoint = "_ar_get_rate@4")]
    public extern static double ar_get_rate(int dev);
    /// <summary>
    /// Four bytes for the device index, which is the only argument.
    /// </summary>
    [DllImport("arsc.dll", EntryPoint = "_ar_io_close@4")]
    public extern static int ar_io_close(int dev);
    /// <summary>
    /// The return value is passed through unchecked, so the caller reads its meaning directly.
    /// </summary>
    [DllImport("arsc.dll", EntryPoint = "_ar_io_cur_seg@4")]
    public extern static int ar_io_cur_seg(int dev);
    /// <summary>
    /// The size is 4 + 8 + 4 + 4 = 20, because the double rate occupies 8 bytes. Changing rate to
    /// float would break the match with the export.
    /// </summary>
    [DllImport("arsc.dll", EntryPoint = "_ar_io_open@20")]
    public extern static int ar_io_open(int dev, double rate, int in_chan, int out_chan);
    /// <summary>
    /// Prepares an ARSC device for input and output.
    /// </summary>
    /// <param name="dev">index to the ARSC device in ARSC's internal device list</param>
    /// <param name="in_data">buffer in which to place incoming audio data</param>
    /// <param name="out_data">buffer from which to retrieve outgoing audio data</param>
    /// <param name="size">sizes of the buffer segments</param>
    /// <param name="nseg">number of ARSC segments</param>
    /// <param name="nswp">number of sweeps</param>
    [DllImport("arsc.dll", EntryPoint = "_ar_io_prepare@24")]
    public extern static int ar_io_prepare(int dev, int[] in_data, int[] out_data, int[] size, int nseg, int nswp);
    /// <summary>
    /// Prepares an ARSC device for int32 audio data input and output.
    /// </summary>
    /// <param name="dev">index to the ARSC device in ARSC's internal device list (in)</param>
    /// <param name="in_data">buffer in which to place incoming audio data (out)</param>
    /// <param name="out_data">buffer from which to retrieve outgoing audio data (in)</param>
    /// <param name="size">width, in words, of the in_data and out_data buffers (in)</param>
    /// <param name="nseg">number of ARSC segments are in in_data and out_data buffers</param>
    /// <param name="nswp">number of ARSC groups per segment</param>
    [DllImport("arsc.dll", EntryPoint = "_ar_io_prepare_vb@24")]
    public extern static int ar_io_prepare_vb(int dev, int[] in_data, int[] out_data, int[] size, int nseg, int nswp);
    /// <summary>
    /// The size is 4 + 8 + 4 = 16 for dev, the double rate and the channel count.
    /// </summary>
    [DllImport("arsc.dll", EntryPoint = "_ar_out_open@16")]
    public extern static int ar_out_open(int dev, double rate, int out_chan);
    /// <summary>
    /// The marshaller does not pin or copy memory behind an IntPtr, so the caller owns the buffer
    /// and must keep it valid while the library uses it.
    /// </summary>
    [DllImport("arsc.dll", EntryPoint = "_ar_out_prepare@20")]
    public extern static int ar_out_prepare(int dev, IntPtr out_data, int[] size, int nseg, int nswp);
    /// <summary>
    /// Prepares an ARSC device for int32 audio output.
    /// </summary>
    /// <param name="dev">index to the ARSC device in ARSC's internal device list (in)</param>
    /// <param name="out_data">buffer from which to retrieve outgoing audio data (in)</param>
    /// <param name="size">width, in words, of the out_data buffer (in)</param>
    /// <param name="nseg">number of ARSC segments are in the out_data buffer</param>
    /// <param name="nswp">number of ARSC groups per segment</param>
    [DllImport("arsc.dll", EntryPoint = "_ar_out_prepare_vb@20")]
    public extern static int ar_out_prepare_vb(int dev, int[] out_data, int[] size, int nseg, int nswp);
    /// <summary>
    /// Prepares an ARSC device for audio output from a byte buffer.
    /// </summary>
    /// <param name="dev">index to the ARSC device in ARSC's internal device list (in)</param>
    /// <param name="out_data">buffer from which to retrieve outgoing audio data (in)</param>
    /// <param name="size">width, in words, of the out_data buffer (in)</param>
    /// <param name="nseg">number of ARSC segments are in the out_data buffer</param>
    /// <param name="nswp">number of ARSC groups per segment</param>
    [DllImport("arsc.dll", EntryPoint = "_ar_out_prepare_vb@20")]
    public extern static int ar_out_prepare_vb_byte(int dev, byte[] out_data, int[] size, int nseg, int nswp);
    /// <summary>
    /// Prepares an ARSC device for input and output from byte buffers.
    /// </summary>
    /// <param name="dev">index to the ARSC device in ARSC's internal device list (in)</param>
    /// <param name="in_data">buffer in which to put incoming data (out)</param>
    /// <param name="out_data">buffer from which to send outgoing data (in)</param>
    /// <param name="size">sizes of the buffer segments</param>
    /// <param name="nseg">number of ARSC segments are in in_data and out_data buffers</param>
    /// <param name="nswp">number of ARSC groups per segment</param>
    [DllImport("arsc.dll", EntryPoint = "_ar_io_prepare_vb@24")]
    public unsafe extern static int ar_io_prepare_vb_byte(int dev, byte* in_data, byte* out_data, int[] size, int nseg, int nswp);

    /// <summary>
    /// Starts the ARSC device engine.
    /// </summary>
    /// <param name="dev">index to the ARSC device in ARSC's internal device list</param>
    /// <returns></returns>
    [DllImport("arsc.dll", EntryPoint = "_ar_io_start@4")]
    public extern static int ar_io_start(int dev);
    /// <summary>
    /// Stops the ARSC device engine.
    /// </summary>
    /// <param name="dev">index to the ARSC device in ARSC's internal device list</param>
    /// <returns></returns>
    [DllImport("arsc.dll", EntryPoint = "_ar_io_stop@4")]
    public extern static int ar_io_stop(int dev);
    /// <summary>
    /// Four bytes for the device index. The call is exposed as a plain blocking P/Invoke with no
    /// timeout on the managed side.
    /// </summary>
    [DllImport("arsc.dll", EntryPoint = "_ar_io_wait_seg@4")]
    public extern static int ar_io_wait_seg(int dev);
    /// <summary>
    /// The format array is passed by pointer. That makes 8 bytes for dev plus the array, however
    /// long the array is.
    /// </summary>
    [DllImport("arsc.dll", EntryPoint = "_ar_set_fmt@8")]
    public extern static int ar_set_fmt(int dev, int[] fmt);
    /// <summary>
    /// The same layout as ar_set_fmt. The library fills the caller's array, so it must be large
    /// enough for what is written.
    /// </summary>
    [DllImport("arsc.dll", EntryPoint = "_ar_get_fmt@8")]
    public extern static int ar_get_fmt(int dev, int[] fmt);
    /// <summary>
    /// Passes a byte buffer to the library.
    /// </summary>
    /// <param name="ptr"></param>
    /// <returns></returns>
    [DllImport("arsc.dll", EntryPoint = "_junk_pass_pointer@4")]
    public extern static int junk_pass_pointer(byte[] ptr);

    #region Library constant declarations
    /// <summary>
    /// General ARSC device preference, none.
    /// </summary>
    public const int ARSC_PREF_NONE = 0;
    /// <summary>
    /// General ARSC device preference, sync.
    /// </summary>
    public const int ARSC_PREF_SYNC = 1;
    /// <summary>
    /// General ARSC device preference, asio.
    /// </summary>
    public const int ARSC_PREF_ASIO = 2;
    /// <summary>
    /// Limits the maximum length of arsc device names.
    /// </summary>
    public const int ARSC_NAMLEN = 40;
    /// <summary>
    /// Factor for scaling floats to 32-bit.
    /// </summary>
    public const int SCALE_32BIT = 2147483647;
    /// <summary>
    /// Factor for scaling floats to 24-bit.
    /// </summary>
    public const int SCALE_24BIT = 8388607;
    /// <summary>
    /// Default number of input audio channels.
    /// </summary>
    public const int INPUT_CHANNELS = 2;
    /// <summary>
    /// Default number of output audio channels.
    /// </summary>
    public const int OUTPUT_CHANNELS = 2;
    /// <summary>
    /// Default audio sample rate to be used by the device.
    /// </summary>
    public const double SAMPLE_RATE = 44100.0;
    #endregion


    /// <summary>
    /// This is the exception generic to ARSC exceptions.
    /// </summary>
    public class ARSCException : Exception
    {
      /// <summary>
      /// Formatting with "{0}" yields the message text unchanged, except that a null message
      /// becomes an empty string.
      /// </summary>
      public ARSCException(string auxMessage, Exception inner) :
            base(String.Format("{0}", auxMessage), inner)
      {
        // HelpLink is overwritten with a fixed label, so every instance carries the same text
        // whatever code throws it.
        HelpLink = "ARSC Library Error";
        // Source is fixed to the same label, replacing the value the runtime would otherwise
        // derive from the throwing assembly.
        Source = "ARSC Library Error";
      }
    }
  }
}
