/*
 * Runs one worker thread that keeps playing a list of advertisement image files on an external
 * screen, choosing the transport from Global.f.displayType. ttl_new uses serial writes, prt410
 * uses the printerclient socket, and the sf101 types and any unlisted name use multipart HTTP
 * uploads. The names ttl, ttl_restart and ttl_auto_restart are caught by the first dispatch test
 * and send nothing. Each 500 ms poll re-reads shared settings in Global.f, and once the list,
 * times and checkadflag allow it, one cycle walks adArray: every image passes the same guards, is
 * decoded or read, resized where needed, sent, and followed by a hold of advertisementTime1
 * seconds. checkadflag1 stays raised while an image is being handled, and previews on four forms
 * are cleared or updated through Invoke because the loop runs off the UI thread.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using static QrDisplay.Global;
using Point = System.Drawing.Point;

namespace QrDisplay.Class
{
    public partial class DisPlayQR
    {
        /// <summary>
        /// Thread body for the idle advertisement cycle. It polls every 500 ms. When the list,
        /// timing and checkadflag allow it, it walks adArray once per cycle and pushes each image
        /// through the transport tied to displayType: serial, the ConsoleCall helper, a socket or
        /// an HTTP upload. Each image is also mirrored in the preview boxes. NoInlining stops the
        /// JIT from inlining this method, so it always keeps a stack frame of its own.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Advertisement(object from)
        {
            // Any exception the inner catch blocks do not absorb arrives at the three handlers at
            // the end of the method. Reaching them always ends this thread rather than skipping
            // one poll, so the inner try blocks are what keep the worker alive across bad files,
            // port errors and failed uploads.
            try
            {
                // This loop runs for the life of the thread. The only ways out are the break in
                // the ttl_new outer catch and the three catch clauses at the bottom of the method.
                // Each of them lowers checkadflag1 before the method returns.
                while (true)
                {
                    // checkadflag1 is lowered at the start of every poll. The branches below raise
                    // it while an image is being prepared and sent, and lower it again on every
                    // exit from a branch.
                    Global.f.checkadflag1 = false;
                    // 500 ms is the idle poll interval, so while a guard below fails the worker
                    // re-checks its settings twice a second.
                    Thread.Sleep(500);
                    // A null list, an empty list or an advertisementTime of zero or less all mean
                    // advertising is off. continue returns to the poll instead of ending the
                    // thread, so turning ads on later takes effect without restarting the worker.
                    if(Global.f.adArray == null)
                    {
                        // The poll lowered the flag a moment ago. Lowering it here as well keeps
                        // this exit correct on its own, whatever happens to the assignment at the
                        // top of the loop.
                        Global.f.checkadflag1 = false;
                        // continue goes back to the top of the while loop, so the next look at the
                        // settings comes after another 500 ms sleep rather than at once.
                        continue;
                    }
                    // The null test has to come first. Reading Length on a null array would throw
                    // outside every inner catch, reach the method-level handlers and end the
                    // worker for good.
                    if(Global.f.adArray.Length == 0)
                    {
                        // Returning here for an empty array also skips the first-cycle hold and
                        // the preview blanking further down, so an empty list leaves the forms as
                        // they are.
                        Global.f.checkadflag1 = false;
                        continue;
                    }
                    // Besides switching advertising off, this test keeps a zero or negative
                    // advertisementTime away from the first-cycle Thread.Sleep below. Thread.Sleep
                    // rejects any negative value other than -1 with ArgumentOutOfRangeException,
                    // which would otherwise reach the method-level handlers.
                    if (Global.f.advertisementTime <= 0)
                    {
                        Global.f.checkadflag1 = false;
                        continue;
                    }
                    // waitad 0 means the first cycle has not started. The worker holds for
                    // advertisementTime seconds before the first image (30 gives 30000 ms), then
                    // sets waitad to 1 so later polls skip the hold. Putting waitad back to 0
                    // brings the hold back. The product is an int, so values above 2147483 seconds
                    // overflow it.
                    if(Global.f.waitad == 0)
                    {
                        // Nothing is re-checked while this sleep runs. A list swap, a cleared
                        // checkadflag or a new display type made during the hold is seen only when
                        // it ends, by the tests that follow.
                        Thread.Sleep(Global.f.advertisementTime * 1000);
                        // waitad changes only after Sleep returns. If the thread is aborted during
                        // the hold, waitad stays 0 and the next run of this method holds again
                        // before its first image.
                        Global.f.waitad = 1;
                    }
                    // checkadflag is tested only after the first-cycle hold. The hold is therefore
                    // spent even while checkadflag is false, and a cleared checkadflag just sends
                    // the worker back to the 500 ms poll.
                    if (!Global.f.checkadflag)
                    {
                        // Lowering the flag here also covers the case where checkadflag was
                        // cleared while the first-cycle hold was running.
                        Global.f.checkadflag1 = false;
                        // Like the guards above, this goes back to the poll instead of ending the
                        // thread. Setting checkadflag again later starts a fresh cycle from the
                        // first image, because the image loop index is local to each cycle.
                        continue;
                    }
                    // Display types are matched after Trim and ToLower, so " TTL_New " picks the
                    // same branch as "ttl_new". The three ttl names listed in this test take the
                    // else branch at the end of the loop, which sends nothing and shows nothing.
                    if (Global.f.displayType.Trim().ToLower() != "ttl" && Global.f.displayType.Trim().ToLower() != "ttl_restart" && Global.f.displayType.Trim().ToLower() != "ttl_auto_restart")
                    {
                        // label35 is hidden at the start of every cycle for the non-ttl types. The
                        // HTTP branches hide it again right before each upload, so it stays hidden
                        // while images are being posted.
                        try
                        {
                            // Invoke runs each UI change on the thread that owns the control,
                            // because this method runs on a worker thread. Each call has its own
                            // empty catch, so a form that is closed or has no handle yet only
                            // loses its own update.
                            Global.mainform.label35.Invoke(new System.Action(() => { Global.mainform.label35.Visible = false; }));
                        }
                        catch { }
                        // Setting BackgroundImage to null only drops the box's reference. The
                        // image that was shown is not disposed by this call.
                        try
                        {
                            // All four preview boxes are blanked before the branch for the current
                            // display type starts drawing into them.
                            Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = null; }));
                        }
                        catch { }
                        // If one of these form fields is null, the access throws
                        // NullReferenceException inside its own try. A form that was never created
                        // therefore does not stop the other boxes from being cleared.
                        try
                        {
                            Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = null; }));
                        }
                        catch { }
                        // Invoke runs the assignment on the thread that created busy21Cash's box.
                        // If that control has no window handle, Invoke throws and only this box
                        // keeps its old image.
                        try
                        {
                            Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = null; }));
                        }
                        catch { }
                        // The boxes are cleared one after another, in the order mainform, busy21,
                        // busy21Cash, then the petPooja form. Each Invoke waits for its UI thread
                        // to run the assignment, so a busy UI thread delays the start of the cycle
                        // by that long.
                        try
                        {
                            Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = null; }));
                        }
                        catch { }

                        // ttl_new writes to serial: header bytes ttlhead3 first, then the payload,
                        // with 320x480 as the frame size.
                        if (Global.f.displayType.Trim().ToLower() == "ttl_new")
                        {
                            // This try surrounds the whole image loop, the per-image hold
                            // included. Its catch is the only branch-level handler in the method
                            // that can leave the while loop and so end the worker.
                            try
                            {


                                // The loop bound re-reads adArray.Length on every pass, so a list
                                // replaced mid-cycle changes how many images this cycle shows.
                                for (int i = 0; i < Global.f.adArray.Length; i++)
                                {
                                    // The per-image try confines a failure on one file, such as a
                                    // corrupt image, a vanished file or a port error, to that
                                    // image. Its catch waits, lowers the flag, and lets the loop
                                    // go on to the hold and the next entry.
                                    try
                                    {
                                        // The guards are repeated before each image, so a settings
                                        // change ends the cycle within one image rather than after
                                        // the whole list. break leaves only the image loop, with
                                        // checkadflag1 lowered, and the worker falls back to the
                                        // poll.
                                        if (Global.f.adArray == null)
                                        {
                                            Global.f.checkadflag1 = false;
                                            // break leaves only the for loop. The while loop then
                                            // sleeps 500 ms and runs its own null test, which goes
                                            // back to polling instead of stopping.
                                            break;
                                        }
                                        // Together with the null test above, this catches a list
                                        // that another thread emptied or cleared between the for
                                        // test and this point.
                                        if (Global.f.adArray.Length == 0)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        // advertisementTime is read again here, so setting it to
                                        // zero or below mid-cycle also stops the cycle, even
                                        // though its only timing use is the first-cycle hold.
                                        if (Global.f.advertisementTime <= 0)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        // checkadflag is the same switch the poll tests. Clearing
                                        // it mid-cycle ends the cycle before the next file is
                                        // opened, and the poll keeps the worker idle until it is
                                        // set again.
                                        if (!Global.f.checkadflag)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        // A cleared checkqrload stops the cycle here, and it is
                                        // checked again after each image and after each hold.
                                        if (!Global.f.checkqrload)
                                        {
                                            // The poll never tests checkqrload, so a cleared
                                            // checkqrload does not stop a new cycle from starting.
                                            // Each cycle then ends here on its first image, after
                                            // label35 and the previews have been cleared again, so
                                            // that clearing repeats about every 500 ms while the
                                            // flag stays cleared.
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        // checkadflag1 is raised only once all guards have passed,
                                        // just before the file is opened.
                                        Global.f.checkadflag1 = true;
                                        // A path that no longer exists is skipped without an
                                        // error. The settle and hold below still apply, so that
                                        // slot in the cycle keeps its time.
                                        if (System.IO.File.Exists(Global.f.adArray[i].ToString()))
                                        {
                                            // A file removed between the Exists test and this read
                                            // throws FileNotFoundException, which the per-image
                                            // catch absorbs like any other failure. The whole file
                                            // is held in memory for the size check and, on the raw
                                            // path, for the Write.
                                            byte[] imageBytesd = System.IO.File.ReadAllBytes(Global.f.adArray[i].ToString());

                                            // The size is read from the file's bytes, so an exact
                                            // 320x480 file can be sent without being decoded into
                                            // a Bitmap first.
                                            int width = ImageWidth(imageBytesd);
                                            int height = ImageHeight(imageBytesd);
                                            // Only an exact 320x480 match skips resizing. A
                                            // 480x320 file, like any other size, is stretched
                                            // below.
                                            if (width == 320 && height == 480)
                                            {
                                                // The header goes through the MySerial or
                                                // MySerialCore write method, while the payload below
                                                // goes to comSerial.Write directly. Both take their
                                                // wrapper from serialType.
                                                try
                                                {
                                                    // serialType 1 selects MySerialCore, and every other
                                                    // value, 0 included, selects MySerial. The same
                                                    // split is used for every serial write in this
                                                    // method.
                                                    if (Global.f.serialType != 1)
                                                    {
                                                        // The header goes out before the payload. A failed
                                                        // header write is swallowed and the payload is still
                                                        // attempted.
                                                        MySerial.write(Global.f.ttlhead3);
                                                    }
                                                    else
                                                    {
                                                        MySerialCore.write(Global.f.ttlhead3);
                                                    }
                                                }
                                                catch { }

                                                // imagesize is a budget in KB: 40 gives 40 * 1024 =
                                                // 40960 bytes for the converter. Zero or less sends
                                                // the file's own bytes unchanged.
                                                if(Global.f.imagesize > 0)
                                                {
                                                    // A new list is made for each image, so chunks from
                                                    // the previous image never mix into this payload.
                                                    System.Collections.Generic.List<byte[]> buffer_largeImage1 = new System.Collections.Generic.List<byte[]>();
                                                    // The converter reads the file itself here rather
                                                    // than a decoded copy, and returns its output as a
                                                    // list of chunks.
                                                    WebPConverter.encodeFromFile_bulk1(Global.f.adArray[i].ToString(), ref buffer_largeImage1, Global.f.imagesize * 1024);
                                                    // The chunks are joined in list order into one array
                                                    // so the port gets a single Write. Chunks of 4096,
                                                    // 4096 and 1200 bytes give a 9392-byte array, copied
                                                    // to offsets 0, 4096 and 8192.
                                                    var totalLength1 = buffer_largeImage1.Sum(a => a.Length);
                                                    // If the converter leaves the list empty, Sum gives
                                                    // 0, a zero-length array is made, and the Write
                                                    // below sends no payload bytes after the header.
                                                    var result1 = new byte[totalLength1];
                                                    var offset1 = 0;
                                                    // foreach keeps list order. The chunks land back to
                                                    // back with no separator or length prefix between
                                                    // them, so the order the converter produced is the
                                                    // order the device receives.
                                                    foreach (var array in buffer_largeImage1)
                                                    {
                                                        // BlockCopy counts in bytes. For byte arrays that
                                                        // equals element indexes, so offset1 is both the
                                                        // running byte count and the index where the next
                                                        // chunk starts.
                                                        Buffer.BlockCopy(array, 0, result1, offset1, array.Length);
                                                        offset1 += array.Length;
                                                    }
                                                    // Open(false) is called after the header write and
                                                    // right before the payload Write in every serial
                                                    // path of this method.
                                                    Open(false);
                                                    if (Global.f.serialType != 1)
                                                    {
                                                        // SerialPort.Write throws InvalidOperationException
                                                        // when the port is not open and TimeoutException
                                                        // when its write timeout runs out. Either one goes
                                                        // to the per-image catch, so the image is skipped
                                                        // but its hold still applies.
                                                        MySerial.comSerial.Write(result1, 0, result1.Length);
                                                    }
                                                    else
                                                    {
                                                        MySerialCore.comSerial.Write(result1, 0, result1.Length);
                                                        // Only the MySerialCore path waits 1 s after its
                                                        // Write; the MySerial path moves straight on to the
                                                        // settle.
                                                        Thread.Sleep(1000);
                                                    }
                                                }
                                                else
                                                {
                                                    Open(false);
                                                    // Because this path takes the file's bytes as they
                                                    // are, the 320x480 check is the only test they pass.
                                                    // Their encoding is whatever format the file was
                                                    // saved in.
                                                    if (Global.f.serialType != 1)
                                                    {
                                                        // No encoding happens on this path: the exact bytes
                                                        // read from disk go to the port.
                                                        MySerial.comSerial.Write(imageBytesd, 0, imageBytesd.Length);
                                                    }
                                                    else
                                                    {
                                                        MySerialCore.comSerial.Write(imageBytesd, 0, imageBytesd.Length);
                                                        Thread.Sleep(1000);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A Bitmap built from a path keeps the file open
                                                // until it is disposed. The using releases it once
                                                // this image has been sent.
                                                using (var largeImage = new System.Drawing.Bitmap(Global.f.adArray[i].ToString()))
                                                {
                                                    // This stretches the image to exactly 320x480
                                                    // without keeping the aspect ratio. A 1080x1920
                                                    // source is scaled by 320/1080 ≈ 0.296 across and
                                                    // 480/1920 = 0.25 down.
                                                    var resized = new Bitmap(largeImage, new Size(320, 480));

                                                    // data is written to the port only when imagesize is
                                                    // zero or less; the budgeted path below encodes
                                                    // resized instead.
                                                    var data = Global.f.ToBmp16(resized);

                                                    // The header is written only after the resize and
                                                    // the ToBmp16 conversion have finished. A failed
                                                    // decode, resize or conversion therefore throws
                                                    // before the header and sends nothing for that
                                                    // image.
                                                    try
                                                    {
                                                        if (Global.f.serialType != 1)
                                                        {
                                                            MySerial.write(Global.f.ttlhead3);
                                                        }
                                                        else
                                                        {
                                                            MySerialCore.write(Global.f.ttlhead3);
                                                        }
                                                    }
                                                    catch { }
                                                    // Whichever way this test goes, the header above has
                                                    // already been written. The device therefore gets
                                                    // exactly one header per image, followed by either
                                                    // the encoded chunks or the ToBmp16 bytes.
                                                    if (Global.f.imagesize > 0)
                                                    {
                                                        System.Collections.Generic.List<byte[]> buffer_largeImage1 = new System.Collections.Generic.List<byte[]>();
                                                        // Here the converter gets the resized Bitmap rather
                                                        // than the file, so the payload carries the 320x480
                                                        // frame.
                                                        WebPConverter.encodeFromBitmap_bulk1(resized, ref buffer_largeImage1, Global.f.imagesize * 1024);
                                                        // This join works the same way as on the exact-size
                                                        // path: the total length fixes the array size, then
                                                        // each chunk is copied in at the running offset.
                                                        var totalLength1 = buffer_largeImage1.Sum(a => a.Length);
                                                        var result1 = new byte[totalLength1];
                                                        var offset1 = 0;
                                                        foreach (var array in buffer_largeImage1)
                                                        {
                                                            Buffer.BlockCopy(array, 0, result1, offset1, array.Length);
                                                            offset1 += array.Length;
                                                        }
                                                        Open(false);
                                                        if (Global.f.serialType != 1)
                                                        {
                                                            MySerial.comSerial.Write(result1, 0, result1.Length);
                                                        }
                                                        else
                                                        {
                                                            MySerialCore.comSerial.Write(result1, 0, result1.Length);
                                                            Thread.Sleep(1000);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Here the payload is ToBmp16's output for the
                                                        // stretched 320x480 frame, not the file's bytes as
                                                        // on the exact-size path.
                                                        Open(false);
                                                        if (Global.f.serialType != 1)
                                                        {
                                                            MySerial.comSerial.Write(data, 0, data.Length);
                                                        }
                                                        else
                                                        {
                                                            MySerialCore.comSerial.Write(data, 0, data.Length);
                                                            Thread.Sleep(1000);
                                                        }
                                                    }
                                                    // If a Write above threw, this Dispose is skipped
                                                    // and resized is left to the garbage collector,
                                                    // while the enclosing using still releases
                                                    // largeImage.
                                                    try
                                                    {
                                                        // resized has no using of its own, so it is released
                                                        // here by hand after the write.
                                                        resized.Dispose();
                                                    }
                                                    catch { }
                                                }
                                            }
                                        }
                                        // This 500 ms settle after each serial image comes before
                                        // the per-image hold.
                                        Thread.Sleep(500);
                                        // The flag drops once the image is sent and settled,
                                        // before the hold, so it stays low during the
                                        // advertisementTime1 seconds between images.
                                        Global.f.checkadflag1 = false;
                                        // This test comes before the hold, so clearing checkqrload
                                        // while an image is being sent ends the cycle without
                                        // waiting out that image's hold.
                                        if (!Global.f.checkqrload)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                        // The failure path waits the same 500 ms as a sent image
                                        // and then falls through to the hold. A failing file
                                        // therefore still takes its full slot in the cycle.
                                        Thread.Sleep(500);
                                        Global.f.checkadflag1 = false;
                                        if (!Global.f.checkqrload)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                    }
                                    // advertisementTime1 is the per-image hold in seconds: 5 gives
                                    // 5000 ms after each image, and zero or less falls back to 1
                                    // s. advertisementTime, by contrast, only gates the cycle and
                                    // sets the first-cycle hold.
                                    if (Global.f.advertisementTime1 > 0)
                                    {
                                        // The hold sits outside the per-image try. An exception
                                        // here, for example ArgumentOutOfRangeException when the
                                        // product overflows to a negative value, goes to the catch
                                        // around the loop.
                                        Thread.Sleep(Global.f.advertisementTime1 * 1000);
                                    }
                                    else
                                    {
                                        // The 1 s fallback keeps a zero or negative setting from
                                        // running images back to back with only the settle between
                                        // them.
                                        Thread.Sleep(1000);
                                    }
                                    Global.f.checkadflag1 = false;
                                    // checkqrload is checked again after the hold, since the hold
                                    // can be long and the flag may have been cleared during it.
                                    if (!Global.f.checkqrload)
                                    {
                                        Global.f.checkadflag1 = false;
                                        break;
                                    }
                                }
                            }
                            catch
                            {
                                // Only exceptions outside the per-image try reach this catch, such
                                // as one from the for test or from the hold. A checkqrload that is
                                // still set sends the worker back to the poll after the 500 ms
                                // wait.
                                Thread.Sleep(500);
                                Global.f.checkadflag1 = false;
                                if (!Global.f.checkqrload)
                                {
                                    Global.f.checkadflag1 = false;
                                    // This break sits in the catch outside the image loop, so it
                                    // leaves the while(true) loop itself and the method returns.
                                    // It runs only when an exception escaped the image loop and
                                    // checkqrload was already cleared. After that, no more
                                    // advertisements run on this thread.
                                    break;
                                }
                            }
                        }
                        else if (Global.f.displayType.Trim().ToLower() == "ttl")
                        {
                            try
                            {


                                // The for test reads adArray.Length before any guard runs. A list
                                // set to null after the poll throws here and lands in the catch
                                // around the loop instead of in a guard.
                                for (int ii = 0; ii < Global.f.adArray.Length; ii++)
                                {
                                    try
                                    {
                                        // These are the same per-image guards as in ttl_new, so a
                                        // settings change stops the cycle within one image.
                                        if (Global.f.adArray == null)
                                        {
                                            // The guards run before the flag is raised, so a cycle
                                            // stopped here leaves the flag low without ever
                                            // raising it for this image.
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (Global.f.adArray.Length == 0)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (Global.f.advertisementTime <= 0)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (!Global.f.checkadflag)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (!Global.f.checkqrload)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        // The flag goes up before the file is decoded, so it is
                                        // high through the decode, the previews and the serial
                                        // send.
                                        Global.f.checkadflag1 = true;
                                        // ToString on each entry gives the path. A null entry
                                        // throws NullReferenceException here, which the per-image
                                        // catch absorbs before the hold.
                                        if (System.IO.File.Exists(Global.f.adArray[ii].ToString()))
                                        {
                                            // The file is decoded as a Bitmap here. The same
                                            // object is size-checked, shown in the previews and
                                            // passed to the converter.
                                            using (var largeImage = new System.Drawing.Bitmap(Global.f.adArray[ii].ToString()))
                                            {
                                                // Any other size skips to the settle and hold below
                                                // without a send.
                                                if (largeImage.Width == 320 && largeImage.Height == 480)
                                                {
                                                    // Only an exact 320x480 source is previewed on this
                                                    // path. Any other size leaves the boxes as the start
                                                    // of the cycle cleared them.
                                                    try
                                                    {
                                                        // The previews show the decoded source itself, one
                                                        // box per form, each in its own try.
                                                        Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = largeImage; }));
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = largeImage; }));
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = largeImage; }));
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = largeImage; }));
                                                    }
                                                    catch { }
                                                    // The header is written after all four previews.
                                                    // Each Invoke blocks until its UI thread has run the
                                                    // assignment, so a slow UI delays the serial output
                                                    // by as long as those calls take.
                                                    try
                                                    {
                                                        if (Global.f.serialType != 1)
                                                        {
                                                            // ttlhead4 is the header here, where ttl_new writes
                                                            // ttlhead3.
                                                            MySerial.write(Global.f.ttlhead4);
                                                        }
                                                        else
                                                        {
                                                            MySerialCore.write(Global.f.ttlhead4);
                                                        }
                                                    }
                                                    catch { }
                                                    // A positive imagesize gives a budget of imagesize *
                                                    // 1024 bytes, as in ttl_new.
                                                    if (Global.f.imagesize > 0)
                                                    {
                                                        System.Collections.Generic.List<byte[]> buffer_largeImage1 = new System.Collections.Generic.List<byte[]>();
                                                        // The decoded bitmap is encoded here; with an
                                                        // exact-size source this is the same frame as the
                                                        // one on disk.
                                                        WebPConverter.encodeFromBitmap_bulk1(largeImage, ref buffer_largeImage1, Global.f.imagesize * 1024);
                                                        // The chunks are joined in list order into one
                                                        // array, as on the ttl_new paths, so the port
                                                        // receives the payload in a single Write after the
                                                        // header.
                                                        var totalLength1 = buffer_largeImage1.Sum(a => a.Length);
                                                        var result1 = new byte[totalLength1];
                                                        var offset1 = 0;
                                                        foreach (var array in buffer_largeImage1)
                                                        {
                                                            Buffer.BlockCopy(array, 0, result1, offset1, array.Length);
                                                            offset1 += array.Length;
                                                        }
                                                        Open(false);
                                                        if (Global.f.serialType != 1)
                                                        {
                                                            MySerial.comSerial.Write(result1, 0, result1.Length);
                                                        }
                                                        else
                                                        {
                                                            MySerialCore.comSerial.Write(result1, 0, result1.Length);
                                                            Thread.Sleep(1000);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // When imagesize is zero or less, the file is read
                                                        // again and its bytes are sent untouched.
                                                        byte[] imageBytes = System.IO.File.ReadAllBytes(Global.f.adArray[ii].ToString());
                                                        // The file is read before Open(false), so an
                                                        // unreadable file fails before Open or the port is
                                                        // touched, though the header has already been
                                                        // written.
                                                        Open(false);
                                                        if (Global.f.serialType != 1)
                                                        {
                                                            MySerial.comSerial.Write(imageBytes, 0, imageBytes.Length);
                                                        }
                                                        else
                                                        {
                                                            MySerialCore.comSerial.Write(imageBytes, 0, imageBytes.Length);
                                                            Thread.Sleep(1000);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Same 500 ms settle as ttl_new, before the per-image
                                        // hold.
                                        Thread.Sleep(500);

                                        Global.f.checkadflag1 = false;
                                        if (!Global.f.checkqrload)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                        Thread.Sleep(500);
                                        Global.f.checkadflag1 = false;
                                        if (!Global.f.checkqrload)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                    }
                                    // Same hold rule: advertisementTime1 seconds, or 1 s when it
                                    // is zero or less.
                                    if (Global.f.advertisementTime1 > 0)
                                    {
                                        // The hold runs outside the per-image try here too. An
                                        // exception from it reaches the catch below, which returns
                                        // to the poll.
                                        Thread.Sleep(Global.f.advertisementTime1 * 1000);
                                    }
                                    else
                                    {
                                        Thread.Sleep(1000);
                                    }
                                    Global.f.checkadflag1 = false;
                                    if (!Global.f.checkqrload)
                                    {
                                        Global.f.checkadflag1 = false;
                                        break;
                                    }
                                }
                            }
                            catch
                            {
                                // A failure outside the per-image try waits 1 s and returns to the
                                // poll. Unlike ttl_new, this catch never ends the thread.
                                Thread.Sleep(1000);
                                Global.f.checkadflag1 = false;
                            }

                        }
                        else if (Global.f.displayType.Trim().ToLower() == "ttl_auto_restart")
                        {
                            // Failures outside the per-image try end up in the catch of this try,
                            // which returns to the poll after its back-off. The worker keeps
                            // running.
                            try
                            {
                                for (int ii =0; ii < Global.f.adArray.Length; ii++)
                                {
                                    try
                                    {
                                        // These are the same per-image guards as the other
                                        // branches.
                                        if (Global.f.adArray == null)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (Global.f.adArray.Length == 0)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (Global.f.advertisementTime <= 0)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (!Global.f.checkadflag)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (!Global.f.checkqrload)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        // The flag is raised before the port is released and the
                                        // helper is started, and it stays up through the 100 ms
                                        // pause after the start.
                                        Global.f.checkadflag1 = true;

                                        // A missing file skips straight to the hold; nothing is
                                        // closed or written.
                                        if (System.IO.File.Exists(Global.f.adArray[ii].ToString()))
                                        {
                                            byte[] imageBytesdddd;
                                            // largeImage has no using here. The exact-size path
                                            // disposes it by hand after starting the helper, and
                                            // the resize path wraps it in a using.
                                            var largeImage = new System.Drawing.Bitmap(Global.f.adArray[ii].ToString());
                                            // The MemoryStream is released when the using ends.
                                            // ToArray has already copied its contents into
                                            // imageBytesdddd by then, so the array stays valid.
                                            using (MemoryStream ms = new MemoryStream())
                                            {
                                                // Saving with RawFormat re-encodes the image in the
                                                // file's own format, and the width and height are
                                                // then read from these bytes.
                                                largeImage.Save(ms, largeImage.RawFormat);
                                                imageBytesdddd = ms.ToArray();
                                            }
                                            // The size comes from passing the re-encoded bytes to
                                            // ImageWidth and ImageHeight, not from
                                            // largeImage.Width and Height, which the other
                                            // Bitmap-based paths read directly.
                                            int width = ImageWidth(imageBytesdddd);
                                            int height = ImageHeight(imageBytesdddd);
                                            // Only an exact 320x480 image skips the resize step.
                                            if (width == 320 && height == 480)
                                            {
                                                try
                                                {
                                                    // For this type both size paths blank the previews
                                                    // instead of showing the image.
                                                    Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = null; }));
                                                }
                                                catch { }
                                                try
                                                {
                                                    Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = null; }));
                                                }
                                                catch { }
                                                try
                                                {
                                                    Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = null; }));
                                                }
                                                catch { }
                                                try
                                                {
                                                    Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = null; }));
                                                }
                                                catch { }
                                                // ri is passed the decoded source bitmap here, while
                                                // the resize path passes the result of bbHi applied
                                                // to the ToBmp16 data. The compressor then receives
                                                // whichever bytes ri returned.
                                                byte[] imageBytes = ri(largeImage);
                                                // The compressor output is both the file handed to
                                                // the helper and the size matched against the chunk
                                                // table.
                                                byte[] compressedImage = new ImageCompressor().CompressAndSaveImage(imageBytes);

                                                // A Windows serial port can be opened by only one
                                                // handle at a time. This process therefore closes
                                                // and disposes its own handle before ConsoleCall is
                                                // given the same port name and baud rate. Only an
                                                // open port is touched; a null or already closed one
                                                // is left as it is.
                                                try
                                                {
                                                    // serialType picks which wrapper's port is released.
                                                    // If the other wrapper holds a port, it is left
                                                    // open.
                                                    if (Global.f.serialType != 1)
                                                    {
                                                        // Close and Dispose each sit in their own try, so a
                                                        // Close that throws still lets Dispose run on the
                                                        // same port.
                                                        if (MySerial.comSerial != null && MySerial.comSerial.IsOpen)
                                                        {
                                                            try
                                                            {
                                                                MySerial.comSerial.Close();
                                                            }
                                                            catch { }
                                                            try
                                                            {
                                                                MySerial.comSerial.Dispose();
                                                            }
                                                            catch { }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (MySerialCore.comSerial != null && MySerialCore.comSerial.IsOpen)
                                                        {
                                                            try
                                                            {
                                                                MySerialCore.comSerial.Close();
                                                            }
                                                            catch { }
                                                            try
                                                            {
                                                                MySerialCore.comSerial.Dispose();
                                                            }
                                                            catch { }
                                                        }
                                                    }
                                                }
                                                catch { }
                                                // These defaults apply when no chunk entry matches.
                                                // A value taken from the table is waittime in
                                                // milliseconds (seconds × 1000) and gaptime as
                                                // written.
                                                int waittime = 2;
                                                int gaptime = 1000;
                                                // The chunk table is read only when callconsoletype
                                                // equals "console" exactly. Unlike displayType, this
                                                // comparison is case-sensitive and untrimmed, and a
                                                // null or empty table leaves the defaults in place.
                                                if (Global.f.callconsoletype == "console" && Global.f.chunk != null && Global.f.chunk.Length > 0)
                                                {
                                                    try
                                                    {
                                                        // Entries are scanned from index 0 upward. A field
                                                        // that fails to parse throws out of the loop into
                                                        // the empty catch, which stops the scan with the
                                                        // values held at that moment, usually the defaults.
                                                        for (int c = 0; c < Global.f.chunk.Length; c++)
                                                        {
                                                            // Each entry has the form "min-max,seconds,gap". The
                                                            // range is inclusive at both ends and is compared
                                                            // with the compressed size in bytes. For
                                                            // "0-20000,1.5,800", a 15000-byte image gets
                                                            // waittime 1500 and gaptime 800. The first matching
                                                            // entry wins, so overlapping ranges resolve in table
                                                            // order.
                                                            string[] chunkdata = Global.f.chunk[c].Split(',');
                                                            // Entries with fewer than three fields, or a range
                                                            // without '-', are passed over.
                                                            if (chunkdata.Length >= 3)
                                                            {    
                                                                // Splitting the first field on '-' means a range
                                                                // such as "-5-100" yields an empty first piece.
                                                                // Convert.ToInt32 rejects that piece, so the scan
                                                                // stops at such an entry.
                                                                string[] chunksize = chunkdata[0].ToString().Split('-');
                                                                // Both bounds are parsed for every entry until one
                                                                // matches, so a malformed entry after a match is
                                                                // never read. Convert.ToInt32 accepts leading and
                                                                // trailing spaces, so "0 - 20000" still parses as 0
                                                                // and 20000.
                                                                if (chunksize.Length >= 2 && compressedImage.Length >= Convert.ToInt32(chunksize[0]) && compressedImage.Length <= Convert.ToInt32(chunksize[1]))
                                                                {
                                                                    waittime = Convert.ToInt32(Convert.ToDouble(chunkdata[1].ToString()) * 1000);
                                                                    gaptime = Convert.ToInt32(chunkdata[2].ToString());
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch { }
                                                }
                                                // The helper is given a path, so the bytes are
                                                // written to the application folder before it
                                                // starts. Each exact-size image overwrites the same
                                                // file.
                                                System.IO.File.WriteAllBytes(Application.StartupPath + @"\temp.bmp", compressedImage);

                                                // A new ConsoleCall is created for every image.
                                                var consolecall = new ConsoleCall();
                                                
                                                if (Global.f.serialType != 1)
                                                {
                                                    // Port name and baud rate come from whichever serial
                                                    // wrapper serialType selects, the same split used
                                                    // when closing the port above.
                                                    consolecall.start(MySerial.portName, MySerial.baudRate.ToString(), Application.StartupPath + @"\temp.bmp", Global.f.callconsoletype, waittime, gaptime);
                                                }
                                                else
                                                {
                                                    consolecall.start(MySerialCore.portName, MySerialCore.baudRate.ToString(), Application.StartupPath + @"\temp.bmp", Global.f.callconsoletype, waittime, gaptime);
                                                }
                                                // There is a 100 ms pause after starting the helper
                                                // before the source bitmap is released.
                                                Thread.Sleep(100);
                                                
                                                try
                                                {
                                                    largeImage.Dispose();
                                                }
                                                catch { }
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = null; }));
                                                }
                                                catch { }
                                                try
                                                {
                                                    Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = null; }));
                                                }
                                                catch { }
                                                try
                                                {
                                                    Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = null; }));
                                                }
                                                catch { }
                                                try
                                                {
                                                    Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = null; }));
                                                }
                                                catch { }
                                                // The using releases the decoded source once both
                                                // 320x480 copies have been made from it.
                                                using (largeImage)
                                                {
                                                    // Two 320x480 copies are made. resizedv feeds the
                                                    // payload, and resized is released by hand after the
                                                    // using below.
                                                    var resized = new Bitmap(largeImage, new Size(320, 480));

                                                    // resizedv is the copy that is converted, compressed
                                                    // and handed to the helper. Its using releases it
                                                    // even when the conversion or the helper start
                                                    // throws.
                                                    using (var resizedv = new System.Drawing.Bitmap(largeImage, new Size(320, 480)))
                                                    {
                                                        var data = Global.f.ToBmp16(resizedv);
                                                        byte[] imageBytes = ri(bbHi(data));
                                                        byte[] compressedImage = new ImageCompressor().CompressAndSaveImage(imageBytes);

                                                        // Same port release as the exact-size path, for the
                                                        // same single-handle reason.
                                                        try
                                                        {
                                                            if (Global.f.serialType != 1)
                                                            {
                                                                if (MySerial.comSerial != null && MySerial.comSerial.IsOpen)
                                                                {
                                                                    try
                                                                    {
                                                                        MySerial.comSerial.Close();
                                                                    }
                                                                    catch { }
                                                                    try
                                                                    {
                                                                        MySerial.comSerial.Dispose();
                                                                    }
                                                                    catch { }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (MySerialCore.comSerial != null && MySerialCore.comSerial.IsOpen)
                                                                {
                                                                    try
                                                                    {
                                                                        MySerialCore.comSerial.Close();
                                                                    }
                                                                    catch { }
                                                                    try
                                                                    {
                                                                        MySerialCore.comSerial.Dispose();
                                                                    }
                                                                    catch { }
                                                                }
                                                            }
                                                        }
                                                        catch { }
                                                        // Same defaults and chunk table as the exact-size
                                                        // path, matched against this image's compressed
                                                        // size.
                                                        int waittime = 2;
                                                        int gaptime = 1000;
                                                        if (Global.f.callconsoletype == "console" && Global.f.chunk != null && Global.f.chunk.Length > 0)
                                                        {
                                                            try
                                                            {
                                                                for (int c = 0; c < Global.f.chunk.Length; c++)
                                                                {
                                                                    string[] chunkdata = Global.f.chunk[c].Split(',');
                                                                    if (chunkdata.Length >= 3)
                                                                    {
                                                                        string[] chunksize = chunkdata[0].ToString().Split('-');
                                                                        // The range test reads this image's compressed
                                                                        // length, so two images in one cycle can get
                                                                        // different wait and gap values from the same table.
                                                                        if (chunksize.Length >= 2 && compressedImage.Length >= Convert.ToInt32(chunksize[0]) && compressedImage.Length <= Convert.ToInt32(chunksize[1]))
                                                                        {
                                                                            waittime = Convert.ToInt32(Convert.ToDouble(chunkdata[1].ToString()) * 1000);
                                                                            gaptime = Convert.ToInt32(chunkdata[2].ToString());
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            catch { }
                                                        }
                                                        // temp1.bmp is kept apart from temp.bmp, which the
                                                        // exact-size path writes.
                                                        System.IO.File.WriteAllBytes(Application.StartupPath + @"\temp1.bmp", compressedImage);
                                                        var consolecall = new ConsoleCall();
                                                        if (Global.f.serialType != 1)
                                                        {
                                                            // Same port selection as the exact-size path.
                                                            consolecall.start(MySerial.portName, MySerial.baudRate.ToString(), Application.StartupPath + @"\temp1.bmp", Global.f.callconsoletype, waittime, gaptime);
                                                        }
                                                        else
                                                        {
                                                            consolecall.start(MySerialCore.portName, MySerialCore.baudRate.ToString(), Application.StartupPath + @"\temp1.bmp", Global.f.callconsoletype, waittime, gaptime);
                                                        }
                                                        Thread.Sleep(100);
                                                        try
                                                        {
                                                            // resizedv is released here and again when its using
                                                            // ends. A second Dispose on a Bitmap has no further
                                                            // effect.
                                                            resizedv.Dispose();
                                                        }
                                                        catch { }
                                                    }

                                                    try
                                                    {
                                                        resized.Dispose();
                                                    }
                                                    catch { }
                                                }
                                            }
                                            // This branch has no 500 ms settle; the only wait
                                            // after an image is the hold below.
                                            Global.f.checkadflag1 = false;
                                            // This test sits inside the Exists block, so for a
                                            // missing file it is skipped and the loop goes
                                            // straight to the hold.
                                            if (!Global.f.checkqrload)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // A failed image is absorbed here with no settle delay.
                                        // Only a cleared checkqrload stops the cycle.
                                        Global.f.checkadflag1 = false;
                                        if (!Global.f.checkqrload)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                    }
                                    // Same hold rule as the other branches. No checkqrload test
                                    // follows it here; the next image's guards catch a cleared
                                    // flag.
                                    if (Global.f.advertisementTime1 > 0)
                                    {
                                        // Without a settle in this branch, images are
                                        // advertisementTime1 seconds apart plus the time spent
                                        // releasing the port, compressing and starting the helper.
                                        // For a missing file the flag raised above stays up
                                        // through this hold, since the lowering sits inside the
                                        // Exists block.
                                        Thread.Sleep(Global.f.advertisementTime1 * 1000);
                                    }
                                    else
                                    {
                                        Thread.Sleep(1000);
                                    }
                                }
                            }
                            catch
                            {
                                // A 3 s back-off, longer than in the other branches, then back to
                                // the poll.
                                Thread.Sleep(3000);
                                Global.f.checkadflag1 = false;
                            }

                        }
                        else if(Global.f.displayType.Trim().ToLower() == "prt410")
                        {
                            try
                            {
                                // The previews are blanked once at the start of this branch.
                                Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = null; }));
                            }
                            catch { }
                            try
                            {
                                Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = null; }));
                            }
                            catch { }
                            try
                            {
                                Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = null; }));
                            }
                            catch { }
                            try
                            {
                                Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = null; }));
                            }
                            catch { }
                            try
                            {
                                // printerclient is used as it stands for every image. If the
                                // socket has failed, each Send or Receive throws inside the
                                // per-image try, and the cycle carries on to the hold and the next
                                // entry.
                                for (int i = 0; i < Global.f.adArray.Length; i++)
                                {
                                    try
                                    {
                                        // These are the same per-image guards as the other
                                        // branches.
                                        if (Global.f.adArray == null)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (Global.f.adArray.Length == 0)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (Global.f.advertisementTime <= 0)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (!Global.f.checkadflag)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (!Global.f.checkqrload)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        // The flag is raised here, before the file test. Its
                                        // lowering sits with the settle inside the Exists block,
                                        // so a missing file leaves it raised through the hold.
                                        Global.f.checkadflag1 = true;
                                        // A missing file skips to the settle and hold with nothing
                                        // sent.
                                        if (System.IO.File.Exists(Global.f.adArray[i].ToString()))
                                        {
                                            // Decoding comes before the size test, so a file that
                                            // is not a readable image throws here and is absorbed
                                            // by the per-image catch with its 500 ms wait.
                                            using (var largeImage = new System.Drawing.Bitmap(Global.f.adArray[i].ToString()))
                                            {
                                                // Only an exact 240x320 source is used as it stands,
                                                // and it is only previewed.
                                                if (largeImage.Width == 240 && largeImage.Height == 320)
                                                {
                                                    // Each box gets its own copy made with new
                                                    // Bitmap(largeImage), so the preview keeps a usable
                                                    // image after the using releases largeImage.
                                                    try
                                                    {
                                                        Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                    }
                                                    catch { }
                                                }
                                                else
                                                {
                                                    // This stretches to 240x320 without keeping the
                                                    // aspect ratio. A 480x800 source shrinks by 0.5
                                                    // across and 0.4 down.
                                                    var resized = new Bitmap(largeImage, new Size(240, 320));
                                                    // Two 240x320 copies exist at once: resized is made
                                                    // and released by hand, while resizedv is the one
                                                    // that is previewed and encoded for the socket.
                                                    using (var resizedv = new System.Drawing.Bitmap(largeImage, new Size(240, 320)))
                                                    {
                                                        // Each preview is a further copy of resizedv, so
                                                        // releasing resizedv when its using ends does not
                                                        // blank the boxes.
                                                        try
                                                        {
                                                            // The previews show resizedv, the same frame that is
                                                            // encoded for the socket.
                                                            Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = new Bitmap(resizedv); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = new Bitmap(resizedv); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = new Bitmap(resizedv); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = new Bitmap(resizedv); }));
                                                        }
                                                        catch { }
                                                        // A positive imagesize gives the converter a byte
                                                        // budget (20 gives 20480), and only its output goes
                                                        // on the socket.
                                                        if (Global.f.imagesize > 0)
                                                        {
                                                            // Both lists are new for each image and are filled
                                                            // by the converter through ref. One image's message
                                                            // part or chunks never carry over into the next
                                                            // image's payload.
                                                            List<byte[]> buffer_mes = new List<byte[]>();
                                                            List<byte[]> buffer_largeImage = new List<byte[]>();
                                                            // A converter failure is swallowed here and leaves
                                                            // the lists as they were. If buffer_mes is empty,
                                                            // indexing it below throws and the per-image catch
                                                            // skips the send for this image.
                                                            try
                                                            {
                                                                // The converter fills two lists. The first entry of
                                                                // buffer_mes is sent first, and the chunks of
                                                                // buffer_largeImage follow in order.
                                                                WebPConverter.encodeFromBitmap_bulk(resizedv, ref buffer_largeImage, ref buffer_mes, Global.f.imagesize * 1024);
                                                            }
                                                            catch { }
                                                            // The List<byte> grows as the parts are added, and
                                                            // ToArray then copies it into one array of exactly
                                                            // the combined length.
                                                            var tmp1 = new List<byte>();

                                                            // The message part leads and the image chunks
                                                            // follow. They are joined into one array so the
                                                            // socket gets a single Send.
                                                            tmp1.AddRange(buffer_mes[0]);
                                                            // The chunks follow the message part in list order.
                                                            // None is reordered or framed, so the peer gets one
                                                            // continuous byte stream.
                                                            for (int g = 0; g < buffer_largeImage.Count; g++)
                                                            {
                                                                tmp1.AddRange(buffer_largeImage[g]);
                                                            }
                                                            var outBytes1 = tmp1.ToArray();
                                                            // Send returns once the bytes have been handed to
                                                            // the socket, not when the peer has read them.
                                                            Global.f.printerclient.Send(outBytes1);

                                                            var buffer = new byte[4096];
                                                            // Receive blocks until the peer answers or the
                                                            // socket's ReceiveTimeout runs out, which paces this
                                                            // branch to one image per reply. The reply goes into
                                                            // a 4096-byte buffer and its content is not checked.
                                                            int received1 = Global.f.printerclient.Receive(buffer, SocketFlags.None);
                                                        }
                                                        else
                                                        {
                                                            // When imagesize is zero or less, the converter is
                                                            // called with a budget of 0 bytes and the file's own
                                                            // bytes are appended after its output.
                                                            byte[] imageBytes = System.IO.File.ReadAllBytes(Global.f.adArray[i].ToString());
                                                            // The file is read from its original path, not from
                                                            // the 240x320 frame. The tail of this payload is
                                                            // therefore the source file at its own size and
                                                            // format.
                                                            List<byte[]> buffer_mes = new List<byte[]>();
                                                            List<byte[]> buffer_largeImage = new List<byte[]>();
                                                            try
                                                            {
                                                                // The budget passed here is zero or negative. An
                                                                // imagesize of -1 gives -1024.
                                                                WebPConverter.encodeFromBitmap_bulk(resizedv, ref buffer_largeImage, ref buffer_mes, Global.f.imagesize * 1024);
                                                            }
                                                            catch { }
                                                            var tmp1 = new List<byte>();

                                                            tmp1.AddRange(buffer_mes[0]);
                                                            for (int g = 0; g < buffer_largeImage.Count; g++)
                                                            {
                                                                tmp1.AddRange(buffer_largeImage[g]);
                                                            }
                                                            // Concat is lazy. The ToArray on the next line
                                                            // builds one array with the message part, the chunks
                                                            // and the file bytes, in that order.
                                                            var outBytes1 = tmp1.ToArray().Concat(imageBytes);
                                                            Global.f.printerclient.Send(outBytes1.ToArray());

                                                            // Same blocking read as the budgeted path: one reply
                                                            // per image before the loop moves on.
                                                            var buffer = new byte[4096];
                                                            int received1 = Global.f.printerclient.Receive(buffer, SocketFlags.None);
                                                        }
                                                        try
                                                        {
                                                            // resized is released here; resizedv is released by
                                                            // its using.
                                                            resized.Dispose();
                                                        }
                                                        catch { }
                                                    }
                                                }
                                            }
                                            // Same 500 ms settle as the serial branches.
                                            Thread.Sleep(500);
                                            Global.f.checkadflag1 = false;
                                            if (!Global.f.checkqrload)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // A failed image, including a socket error from Send or
                                        // Receive, waits 500 ms here and still takes the full hold
                                        // and the extra 600 ms before the next one.
                                        Thread.Sleep(500);
                                        Global.f.checkadflag1 = false;
                                        if (!Global.f.checkqrload)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                    }
                                    // Same hold rule: advertisementTime1 seconds, or 1 s when it
                                    // is zero or less.
                                    if (Global.f.advertisementTime1 > 0)
                                    {
                                        Thread.Sleep(Global.f.advertisementTime1 * 1000);
                                    }
                                    else
                                    {
                                        Thread.Sleep(1000);
                                    }
                                    // prt410 adds 600 ms on top of the hold. With a hold of 5 s
                                    // and the 500 ms settle, images are about 6.1 s apart plus
                                    // send time.
                                    Thread.Sleep(600);
                                    // For a missing file nothing above lowered the flag, because
                                    // the settle and its lowering sit inside the Exists block.
                                    // This line lowers it only after the hold and the 600 ms.
                                    Global.f.checkadflag1 = false;
                                    if (!Global.f.checkqrload)
                                    {
                                        Global.f.checkadflag1 = false;
                                        break;
                                    }
                                }
                            }
                            catch
                            {
                                // A 1 s back-off, then back to the poll.
                                Thread.Sleep(1000);
                                // Of the branch-level catches, only the one around the ttl_new
                                // loop can leave the while loop. This one returns to the poll
                                // after the 1 s back-off.
                                Global.f.checkadflag1 = false;
                            }

                        }
                        else if (Global.f.displayType.Trim().ToLower() == "sf101_api")
                        {
                            try
                            {
                                Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = null; }));
                            }
                            catch { }
                            try
                            {
                                Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = null; }));
                            }
                            catch { }
                            try
                            {
                                Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = null; }));
                            }
                            catch { }
                            try
                            {
                                Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = null; }));
                            }
                            catch { }
                            try
                            {
                                for (int i = 0; i < Global.f.adArray.Length; i++)
                                {
                                    try
                                    {
                                        // These are the same per-image guards as the other
                                        // branches.
                                        if (Global.f.adArray == null)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (Global.f.adArray.Length == 0)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (Global.f.advertisementTime <= 0)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (!Global.f.checkadflag)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (!Global.f.checkqrload)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        Global.f.checkadflag1 = true;
                                        // A missing file skips to the settle and hold with nothing
                                        // uploaded.
                                        if (System.IO.File.Exists(Global.f.adArray[i].ToString()))
                                        {
                                            // As in prt410, an unreadable image throws in this
                                            // constructor. Here the per-image catch waits only 50
                                            // ms before the hold.
                                            using (var largeImage = new System.Drawing.Bitmap(Global.f.adArray[i].ToString()))
                                            {

                                                // An exact 320x480 source is previewed and uploaded
                                                // at its own size.
                                                if (largeImage.Width == 320 && largeImage.Height == 480)
                                                {
                                                    // Each box gets its own copy of largeImage, so the
                                                    // previews outlive the using that releases the
                                                    // source.
                                                    try
                                                    {
                                                        Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                    }
                                                    catch { }
                                                    byte[] imageBytesd;
                                                    using (MemoryStream ms = new MemoryStream())
                                                    {
                                                        // The image is encoded once at the encoder's default
                                                        // quality, and only this size decides whether the
                                                        // quality loop runs.
                                                        largeImage.Save(ms, ImageFormat.Jpeg);
                                                        imageBytesd = ms.ToArray();
                                                    }
                                                    // With imagesize zero or less, this exact-size image
                                                    // is previewed but not uploaded.
                                                    if (Global.f.imagesize > 0)
                                                    {
                                                        // The budget is in bytes: imagesize 60 gives 61440.
                                                        int maxFileSize = Global.f.imagesize * 1024;
                                                        int quality = 100; // Start with the highest quality
                                                        byte[] compressedImageBytes;
                                                        using (var remoteFile = new
                                                            WebClient_with_timeout())
                                                        {
                                                            remoteFile.QueryString.Add("code", "base64img");
                                                            remoteFile.QueryString.Add("printerid", Global.f.systemid);
                                                            // This test compares the size of the default-quality
                                                            // JPEG with the budget. For imagesize 60 (61440
                                                            // bytes), a 45000-byte JPEG is uploaded as it is,
                                                            // while a 90000-byte one leads to the call and the
                                                            // quality loop.
                                                            if (imageBytesd.Length > maxFileSize)
                                                            {
                                                                // This call gets "img2webp" and false, and runs only
                                                                // when the default-quality JPEG is over budget,
                                                                // before the loop starts.
                                                                objects.callapiwithoutdown("img2webp", false);
                                                                // The loop tries quality 100, 95, 90 and so on down
                                                                // to 5, at most 20 encodes, and stops at the first
                                                                // result within budget. If none fits, the quality 5
                                                                // result is uploaded anyway. Quality 100 can produce
                                                                // more bytes than the default-quality encode that
                                                                // started the loop, so the first pass rarely fits.
                                                                do
                                                                {
                                                                    // Each attempt encodes from largeImage afresh into a
                                                                    // new stream, so quality losses do not add up from
                                                                    // one attempt to the next.
                                                                    using (MemoryStream msImage = new MemoryStream())
                                                                    {
                                                                        // Save image with current quality level
                                                                        ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                                        EncoderParameters encoderParams = new EncoderParameters(1);
                                                                        // The JPEG quality parameter takes values from 0 to
                                                                        // 100, and the loop never passes below 5.
                                                                        encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                                                        // Saving with a codec and EncoderParameters applies
                                                                        // the chosen quality. The first Save above, with
                                                                        // only a format, uses the encoder's default.
                                                                        largeImage.Save(msImage, jpegCodec, encoderParams);

                                                                        // Update image bytes with compressed version
                                                                        compressedImageBytes = msImage.ToArray();
                                                                    }

                                                                    // quality drops before the size test. After a break
                                                                    // it already holds the next lower value, while the
                                                                    // bytes kept are the ones encoded at the previous
                                                                    // value.
                                                                    quality -= 5; // Reduce quality for the next iteration

                                                                    // Check if the compressed image size meets the threshold
                                                                    if (compressedImageBytes.Length <= maxFileSize)
                                                                    {
                                                                        break; // Exit the loop
                                                                    }

                                                                } while (quality > 0);
                                                            }
                                                            else
                                                            {
                                                                // Within budget, the default-quality JPEG goes out
                                                                // unchanged.
                                                                compressedImageBytes = imageBytesd;
                                                            }
                                                            try
                                                            {
                                                                // label35 is hidden again right before each upload.
                                                                Global.mainform.label35.Invoke(new System.Action(() => { Global.mainform.label35.Visible = false; }));
                                                            }
                                                            catch { }
                                                            // Appending "" turns a null wifijpgApi into an empty
                                                            // string instead of passing null to RestClient.
                                                            var client1 = new RestSharp.RestClient(Global.f.wifijpgApi + "");
                                                            // RestSharp's Timeout is in milliseconds, so a slow
                                                            // endpoint can hold the loop for up to 10 s per
                                                            // image.
                                                            client1.Timeout = 10000;
                                                            // A new RestClient and request are built for every
                                                            // upload, so no connection settings or state carry
                                                            // over between images.
                                                            var request1 = new RestRequest(Method.POST);
                                                            // AlwaysMultipartFormData makes RestSharp send the
                                                            // body as multipart form data, with the image as its
                                                            // single file part.
                                                            request1.AlwaysMultipartFormData = true;
                                                            // The part is named "js". The file name is the
                                                            // current tick count plus ".jpg", so successive
                                                            // uploads get distinct names.
                                                            request1.AddFile("js", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "multipart/form-data");
                                                            // Execute reports transport and HTTP failures in the
                                                            // returned response instead of throwing, and the
                                                            // response is not read. A failed upload therefore
                                                            // neither stops the cycle nor reaches the catch
                                                            // below.
                                                            client1.Execute(request1);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Any other size is stretched to 320x480 without
                                                    // keeping the aspect ratio.
                                                    var resized = new Bitmap(largeImage, new Size(320, 480));
                                                    using (var resizedv = new System.Drawing.Bitmap(largeImage, new Size(320, 480)))
                                                    {
                                                        // The previews show resizedv, the frame that is
                                                        // measured and encoded below.
                                                        try
                                                        {
                                                            Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = new Bitmap(resizedv); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = new Bitmap(resizedv); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = new Bitmap(resizedv); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = new Bitmap(resizedv); }));
                                                        }
                                                        catch { }
                                                        // Only the length of this output is compared with
                                                        // the budget. When it fits, these bytes themselves
                                                        // are uploaded under the .jpg file name. When it
                                                        // does not, the quality loop below encodes resizedv
                                                        // as JPEG instead.
                                                        byte[] imageBytes = Global.f.ToBmp16(resizedv);
                                                        if (Global.f.imagesize > 0)
                                                        {
                                                            // Same budget as the exact-size path: imagesize *
                                                            // 1024 bytes.
                                                            int maxFileSize = Global.f.imagesize * 1024;
                                                            int quality = 100; // Start with the highest quality
                                                            byte[] compressedImageBytes;
                                                            // The budget is compared with the length of the
                                                            // ToBmp16 output, not with a JPEG size. For
                                                            // imagesize 60, output above 61440 bytes sends the
                                                            // loop to JPEG encoding, and output at or under it
                                                            // is uploaded.
                                                            if (imageBytes.Length > maxFileSize)
                                                            {
                                                                do
                                                                {
                                                                    // Here the attempts encode resizedv, the 320x480
                                                                    // frame, rather than largeImage as on the exact-size
                                                                    // path.
                                                                    using (MemoryStream msImage = new MemoryStream())
                                                                    {
                                                                        // Save image with current quality level
                                                                        ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                                        EncoderParameters encoderParams = new EncoderParameters(1);
                                                                        encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                                                        resizedv.Save(msImage, jpegCodec, encoderParams);

                                                                        // Update image bytes with compressed version
                                                                        compressedImageBytes = msImage.ToArray();
                                                                    }

                                                                    quality -= 5; // Reduce quality for the next iteration

                                                                    // Check if the compressed image size meets the threshold
                                                                    if (compressedImageBytes.Length <= maxFileSize)
                                                                    {
                                                                        break; // Exit the loop
                                                                    }

                                                                } while (quality > 0);
                                                            }
                                                            else
                                                            {
                                                                // Within budget, the ToBmp16 bytes are uploaded as
                                                                // they are.
                                                                compressedImageBytes = imageBytes;
                                                            }
                                                            try
                                                            {
                                                                Global.mainform.label35.Invoke(new System.Action(() => { Global.mainform.label35.Visible = false; }));
                                                            }
                                                            catch { }
                                                            // The upload goes to wifijpgApi, the same endpoint
                                                            // as the exact-size path of this type, with the same
                                                            // part name and tick-based file name.
                                                            var client1 = new RestSharp.RestClient(Global.f.wifijpgApi + "");
                                                            // Same 10 s timeout per upload.
                                                            client1.Timeout = 10000;
                                                            var request1 = new RestRequest(Method.POST);
                                                            request1.AlwaysMultipartFormData = true;
                                                            request1.AddFile("js", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "multipart/form-data");
                                                            client1.Execute(request1);
                                                        }
                                                        else
                                                        {
                                                            var resized1 = new Bitmap(resizedv, new Size(320, 480));
                                                            using (var resized11 = new System.Drawing.Bitmap(resizedv, new Size(320, 480)))
                                                            {
                                                                try
                                                                {
                                                                    // On this path the boxes are updated again, with
                                                                    // copies of resized11, a further 320x480 copy of
                                                                    // resizedv.
                                                                    Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = new Bitmap(resized11); }));
                                                                }
                                                                catch { }
                                                                try
                                                                {
                                                                    Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = new Bitmap(resized11); }));
                                                                }
                                                                catch { }
                                                                try
                                                                {
                                                                    Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = new Bitmap(resized11); }));
                                                                }
                                                                catch { }
                                                                try
                                                                {
                                                                    Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = new Bitmap(resized11); }));
                                                                }
                                                                catch { }
                                                                imageBytes = Global.f.ToBmp16(resized11);
                                                                if (Global.f.imagesize > 0)
                                                                {
                                                                    int maxFileSize = Global.f.imagesize * 1024;
                                                                    int quality = 100; // Start with the highest quality
                                                                    byte[] compressedImageBytes;
                                                                    if (imageBytes.Length > maxFileSize)
                                                                    {
                                                                        do
                                                                        {
                                                                            using (MemoryStream msImage = new MemoryStream())
                                                                            {
                                                                                // Save image with current quality level
                                                                                ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                                                EncoderParameters encoderParams = new EncoderParameters(1);
                                                                                encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                                                                resized1.Save(msImage, jpegCodec, encoderParams);

                                                                                // Update image bytes with compressed version
                                                                                compressedImageBytes = msImage.ToArray();
                                                                            }

                                                                            quality -= 5; // Reduce quality for the next iteration

                                                                            // Check if the compressed image size meets the threshold
                                                                            if (compressedImageBytes.Length <= maxFileSize)
                                                                            {
                                                                                break; // Exit the loop
                                                                            }

                                                                        } while (quality > 0);
                                                                    }
                                                                    else
                                                                    {
                                                                        compressedImageBytes = imageBytes;
                                                                    }
                                                                    try
                                                                    {
                                                                        Global.mainform.label35.Invoke(new System.Action(() => { Global.mainform.label35.Visible = false; }));
                                                                    }
                                                                    catch { }
                                                                    var client1 = new RestSharp.RestClient(Global.f.wifijpgApi + "");
                                                                    client1.Timeout = 10000;
                                                                    var request1 = new RestRequest(Method.POST);
                                                                    request1.AlwaysMultipartFormData = true;
                                                                    request1.AddFile("js", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "multipart/form-data");
                                                                    client1.Execute(request1);
                                                                }
                                                            }
                                                        }
                                                        // resized is released by hand; resizedv is released
                                                        // by its using.
                                                        try
                                                        {
                                                            resized.Dispose();
                                                        }
                                                        catch { }
                                                    }
                                                }
                                            }
                                            // The HTTP branches settle for 50 ms after an image,
                                            // where the serial branches settle for 500 ms.
                                            Thread.Sleep(50);
                                            Global.f.checkadflag1 = false;
                                            if (!Global.f.checkqrload)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // A failed image waits 50 ms and the cycle moves on unless
                                        // checkqrload is cleared.
                                        Thread.Sleep(50);
                                        Global.f.checkadflag1 = false;
                                        if (!Global.f.checkqrload)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                    }
                                    // Same hold rule as the other branches.
                                    if (Global.f.advertisementTime1 > 0)
                                    {
                                        // The settle and the flag lowering sit inside the Exists
                                        // block in this branch. For a missing file the flag raised
                                        // above stays up through this hold and is lowered only
                                        // after it.
                                        Thread.Sleep(Global.f.advertisementTime1 * 1000);
                                    }
                                    else
                                    {
                                        Thread.Sleep(1000);
                                    }

                                    // No checkqrload test follows the hold here; the next image's
                                    // guards catch a cleared flag.
                                    Global.f.checkadflag1 = false;
                                }
                            }
                            catch
                            {
                                // A 1 s back-off, then back to the poll.
                                Thread.Sleep(1000);
                                Global.f.checkadflag1 = false;
                            }

                        }
                        else if (Global.f.displayType.Trim().ToLower() == "sf101_api_dl_p")
                        {
                            try
                            {
                                Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = null; }));
                            }
                            catch { }
                            try
                            {
                                Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = null; }));
                            }
                            catch { }
                            try
                            {
                                Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = null; }));
                            }
                            catch { }
                            try
                            {
                                Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = null; }));
                            }
                            catch { }
                            try
                            {
                                for (int i = 0; i < Global.f.adArray.Length; i++)
                                {
                                    try
                                    {
                                        // These are the same per-image guards as the other
                                        // branches.
                                        if (Global.f.adArray == null)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (Global.f.adArray.Length == 0)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (Global.f.advertisementTime <= 0)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (!Global.f.checkadflag)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (!Global.f.checkqrload)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        Global.f.checkadflag1 = true;
                                        // File.Exists returns false for an empty path as well as
                                        // for a missing file, so an empty entry is skipped in the
                                        // same way.
                                        if (System.IO.File.Exists(Global.f.adArray[i].ToString()))
                                        {
                                            using (var largeImage = new System.Drawing.Bitmap(Global.f.adArray[i].ToString()))
                                            {

                                                // An exact 320x480 source is previewed and uploaded
                                                // at its own size, as in sf101_api.
                                                if (largeImage.Width == 320 && largeImage.Height == 480)
                                                {
                                                    try
                                                    {
                                                        Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                    }
                                                    catch { }
                                                    byte[] imageBytesd;
                                                    using (MemoryStream ms = new MemoryStream())
                                                    {
                                                        // Only this default-quality encode decides whether
                                                        // the quality loop runs.
                                                        largeImage.Save(ms, ImageFormat.Jpeg);
                                                        imageBytesd = ms.ToArray();
                                                    }
                                                    // An imagesize of 0 or below skips the upload for an
                                                    // exact-size image. An imagesize of 1 already gives
                                                    // a budget of 1024 bytes.
                                                    if (Global.f.imagesize > 0)
                                                    {
                                                        // The budget in bytes is imagesize * 1024.
                                                        int maxFileSize = Global.f.imagesize * 1024;
                                                        int quality = 100; // Start with the highest quality
                                                        byte[] compressedImageBytes;
                                                        using (var remoteFile = new
                                                            WebClient_with_timeout())
                                                        {
                                                            remoteFile.QueryString.Add("code", "base64img");
                                                            remoteFile.QueryString.Add("printerid", Global.f.systemid);
                                                            // For imagesize 40 the budget is 40960 bytes. A
                                                            // 52000-byte default JPEG leads to the call and the
                                                            // quality loop, while a 38000-byte one is uploaded
                                                            // unchanged.
                                                            if (imageBytesd.Length > maxFileSize)
                                                            {
                                                                // This call gets "img2webp1" and false, and runs
                                                                // only when the default-quality JPEG is over budget.
                                                                objects.callapiwithoutdown("img2webp1", false);
                                                                // Trace with a 40960-byte budget: if quality 100
                                                                // gives 120000 bytes, 95 gives 80000 and 90 gives
                                                                // 39000, the loop stops after three encodes and
                                                                // uploads the 39000-byte result, with quality left
                                                                // at 85.
                                                                do
                                                                {
                                                                    using (MemoryStream msImage = new MemoryStream())
                                                                    {
                                                                        // Save image with current quality level
                                                                        ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                                        EncoderParameters encoderParams = new EncoderParameters(1);
                                                                        encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                                                        largeImage.Save(msImage, jpegCodec, encoderParams);

                                                                        // Update image bytes with compressed version
                                                                        compressedImageBytes = msImage.ToArray();
                                                                    }

                                                                    quality -= 5; // Reduce quality for the next iteration

                                                                    // Check if the compressed image size meets the threshold
                                                                    if (compressedImageBytes.Length <= maxFileSize)
                                                                    {
                                                                        break; // Exit the loop
                                                                    }

                                                                } while (quality > 0);
                                                            }
                                                            else
                                                            {
                                                                compressedImageBytes = imageBytesd;
                                                            }
                                                            try
                                                            {
                                                                Global.mainform.label35.Invoke(new System.Action(() => { Global.mainform.label35.Visible = false; }));
                                                            }
                                                            catch { }
                                                            // Uploads for this type go to wifijpgApi1, with the
                                                            // same 10 s timeout and an unread response.
                                                            var client1 = new RestSharp.RestClient(Global.f.wifijpgApi1 + "");
                                                            // Each upload may take up to 10 s. With a 5 s hold,
                                                            // an endpoint that never answers stretches each
                                                            // image slot to about 15 s plus encoding time and
                                                            // the 50 ms settle.
                                                            client1.Timeout = 10000;
                                                            var request1 = new RestRequest(Method.POST);
                                                            request1.AlwaysMultipartFormData = true;
                                                            request1.AddFile("js", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "multipart/form-data");
                                                            client1.Execute(request1);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Any other size is stretched to 320x480 without
                                                    // keeping the aspect ratio.
                                                    var resized = new Bitmap(largeImage, new Size(320, 480));
                                                    using (var resizedv = new System.Drawing.Bitmap(largeImage, new Size(320, 480)))
                                                    {
                                                        try
                                                        {
                                                            Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = new Bitmap(resizedv); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = new Bitmap(resizedv); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = new Bitmap(resizedv); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = new Bitmap(resizedv); }));
                                                        }
                                                        catch { }
                                                        // As in sf101_api, only the size of this output is
                                                        // compared with the budget, and when it fits these
                                                        // bytes are the upload.
                                                        byte[] imageBytes = Global.f.ToBmp16(resizedv);
                                                        if (Global.f.imagesize > 0)
                                                        {
                                                            int maxFileSize = Global.f.imagesize * 1024;
                                                            int quality = 100; // Start with the highest quality
                                                            byte[] compressedImageBytes;
                                                            if (imageBytes.Length > maxFileSize)
                                                            {
                                                                do
                                                                {
                                                                    using (MemoryStream msImage = new MemoryStream())
                                                                    {
                                                                        // Save image with current quality level
                                                                        ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                                        EncoderParameters encoderParams = new EncoderParameters(1);
                                                                        encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                                                        // Each pass encodes resizedv at the current quality,
                                                                        // independent of the ToBmp16 bytes whose size
                                                                        // started the loop.
                                                                        resizedv.Save(msImage, jpegCodec, encoderParams);

                                                                        // Update image bytes with compressed version
                                                                        compressedImageBytes = msImage.ToArray();
                                                                    }

                                                                    quality -= 5; // Reduce quality for the next iteration

                                                                    // Check if the compressed image size meets the threshold
                                                                    if (compressedImageBytes.Length <= maxFileSize)
                                                                    {
                                                                        break; // Exit the loop
                                                                    }

                                                                } while (quality > 0);
                                                            }
                                                            else
                                                            {
                                                                compressedImageBytes = imageBytes;
                                                            }
                                                            try
                                                            {
                                                                Global.mainform.label35.Invoke(new System.Action(() => { Global.mainform.label35.Visible = false; }));
                                                            }
                                                            catch { }
                                                            // Same endpoint, timeout and file naming as the
                                                            // exact-size path.
                                                            var client1 = new RestSharp.RestClient(Global.f.wifijpgApi1 + "");
                                                            client1.Timeout = 10000;
                                                            var request1 = new RestRequest(Method.POST);
                                                            request1.AlwaysMultipartFormData = true;
                                                            request1.AddFile("js", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "multipart/form-data");
                                                            client1.Execute(request1);
                                                        }
                                                        else
                                                        {
                                                            var resized1 = new Bitmap(resizedv, new Size(320, 480));
                                                            using (var resized11 = new System.Drawing.Bitmap(resizedv, new Size(320, 480)))
                                                            {
                                                                try
                                                                {
                                                                    Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = new Bitmap(resized11); }));
                                                                }
                                                                catch { }
                                                                try
                                                                {
                                                                    Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = new Bitmap(resized11); }));
                                                                }
                                                                catch { }
                                                                try
                                                                {
                                                                    Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = new Bitmap(resized11); }));
                                                                }
                                                                catch { }
                                                                try
                                                                {
                                                                    Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = new Bitmap(resized11); }));
                                                                }
                                                                catch { }
                                                                imageBytes = Global.f.ToBmp16(resized11);
                                                                if (Global.f.imagesize > 0)
                                                                {
                                                                    int maxFileSize = Global.f.imagesize * 1024;
                                                                    int quality = 100; // Start with the highest quality
                                                                    byte[] compressedImageBytes;
                                                                    if (imageBytes.Length > maxFileSize)
                                                                    {
                                                                        do
                                                                        {
                                                                            using (MemoryStream msImage = new MemoryStream())
                                                                            {
                                                                                // Save image with current quality level
                                                                                ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                                                EncoderParameters encoderParams = new EncoderParameters(1);
                                                                                encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                                                                resized1.Save(msImage, jpegCodec, encoderParams);

                                                                                // Update image bytes with compressed version
                                                                                compressedImageBytes = msImage.ToArray();
                                                                            }

                                                                            quality -= 5; // Reduce quality for the next iteration

                                                                            // Check if the compressed image size meets the threshold
                                                                            if (compressedImageBytes.Length <= maxFileSize)
                                                                            {
                                                                                break; // Exit the loop
                                                                            }

                                                                        } while (quality > 0);
                                                                    }
                                                                    else
                                                                    {
                                                                        compressedImageBytes = imageBytes;
                                                                    }
                                                                    try
                                                                    {
                                                                        Global.mainform.label35.Invoke(new System.Action(() => { Global.mainform.label35.Visible = false; }));
                                                                    }
                                                                    catch { }
                                                                    var client1 = new RestSharp.RestClient(Global.f.wifijpgApi1 + "");
                                                                    client1.Timeout = 10000;
                                                                    var request1 = new RestRequest(Method.POST);
                                                                    request1.AlwaysMultipartFormData = true;
                                                                    request1.AddFile("js", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "multipart/form-data");
                                                                    client1.Execute(request1);
                                                                }
                                                            }
                                                        }
                                                        try
                                                        {
                                                            resized.Dispose();
                                                        }
                                                        catch { }
                                                    }
                                                }
                                            }
                                            // 50 ms settle, as in the other HTTP branches.
                                            Thread.Sleep(50);
                                            Global.f.checkadflag1 = false;
                                            if (!Global.f.checkqrload)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // A failed image in this branch costs only 50 ms before
                                        // the hold, the same settle as an image that was sent.
                                        Thread.Sleep(50);
                                        Global.f.checkadflag1 = false;
                                        if (!Global.f.checkqrload)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                    }
                                    // Same hold rule as the other branches.
                                    if (Global.f.advertisementTime1 > 0)
                                    {
                                        Thread.Sleep(Global.f.advertisementTime1 * 1000);
                                    }
                                    else
                                    {
                                        Thread.Sleep(1000);
                                    }

                                    // For a missing file the flag raised before the Exists test
                                    // stays up through the hold, because the settle and its
                                    // lowering sit inside that block. This line lowers it.
                                    Global.f.checkadflag1 = false;
                                }
                            }
                            catch
                            {
                                // A 1 s back-off, then back to the poll.
                                Thread.Sleep(1000);
                                Global.f.checkadflag1 = false;
                            }

                        }
                        else if (Global.f.displayType.Trim().ToLower() == "sf101_api_dl_l")
                        {
                            try
                            {
                                Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = null; }));
                            }
                            catch { }
                            try
                            {
                                Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = null; }));
                            }
                            catch { }
                            try
                            {
                                Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = null; }));
                            }
                            catch { }
                            try
                            {
                                Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = null; }));
                            }
                            catch { }
                            try
                            {
                                for (int i = 0; i < Global.f.adArray.Length; i++)
                                {
                                    try
                                    {
                                        // These are the same per-image guards as the other
                                        // branches.
                                        if (Global.f.adArray == null)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (Global.f.adArray.Length == 0)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (Global.f.advertisementTime <= 0)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (!Global.f.checkadflag)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        if (!Global.f.checkqrload)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                        Global.f.checkadflag1 = true;
                                        if (System.IO.File.Exists(Global.f.adArray[i].ToString()))
                                        {
                                            using (var largeImage = new System.Drawing.Bitmap(Global.f.adArray[i].ToString()))
                                            {

                                                // Only an exact 480x800 source is uploaded at its
                                                // own size.
                                                if (largeImage.Width == 480 && largeImage.Height == 800)
                                                {
                                                    try
                                                    {
                                                        Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                    }
                                                    catch { }
                                                    byte[] imageBytesd;
                                                    using (MemoryStream ms = new MemoryStream())
                                                    {
                                                        // Only this default-quality encode decides whether
                                                        // the quality loop runs.
                                                        largeImage.Save(ms, ImageFormat.Jpeg);
                                                        imageBytesd = ms.ToArray();
                                                    }
                                                    if (Global.f.imagesize > 0)
                                                    {
                                                        // The budget in bytes: imagesize 100 gives 102400.
                                                        int maxFileSize = Global.f.imagesize * 1024;
                                                        int quality = 100; // Start with the highest quality
                                                        byte[] compressedImageBytes;
                                                        using (var remoteFile = new
                                                            WebClient_with_timeout())
                                                        {
                                                            remoteFile.QueryString.Add("code", "base64img");
                                                            remoteFile.QueryString.Add("printerid", Global.f.systemid);
                                                            // With imagesize 100, a default-quality 480x800 JPEG
                                                            // of at most 102400 bytes is uploaded without the
                                                            // call or the quality loop.
                                                            if (imageBytesd.Length > maxFileSize)
                                                            {
                                                                // This call gets "img2webp2" and false, and runs
                                                                // only when the default-quality JPEG is over budget.
                                                                objects.callapiwithoutdown("img2webp2", false);
                                                                do
                                                                {
                                                                    using (MemoryStream msImage = new MemoryStream())
                                                                    {
                                                                        // Save image with current quality level
                                                                        ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                                        EncoderParameters encoderParams = new EncoderParameters(1);
                                                                        encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                                                        // Every pass starts again from largeImage at the
                                                                        // current quality, so the bytes kept are one encode
                                                                        // at one quality setting.
                                                                        largeImage.Save(msImage, jpegCodec, encoderParams);

                                                                        // Update image bytes with compressed version
                                                                        compressedImageBytes = msImage.ToArray();
                                                                    }

                                                                    quality -= 5; // Reduce quality for the next iteration

                                                                    // Check if the compressed image size meets the threshold
                                                                    if (compressedImageBytes.Length <= maxFileSize)
                                                                    {
                                                                        break; // Exit the loop
                                                                    }

                                                                } while (quality > 0);
                                                            }
                                                            else
                                                            {
                                                                compressedImageBytes = imageBytesd;
                                                            }
                                                            try
                                                            {
                                                                Global.mainform.label35.Invoke(new System.Action(() => { Global.mainform.label35.Visible = false; }));
                                                            }
                                                            catch { }
                                                            // Uploads go to wifijpgApi1, with the same 10 s
                                                            // timeout and an unread response.
                                                            var client1 = new RestSharp.RestClient(Global.f.wifijpgApi1 + "");
                                                            client1.Timeout = 10000;
                                                            var request1 = new RestRequest(Method.POST);
                                                            request1.AlwaysMultipartFormData = true;
                                                            request1.AddFile("js", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "multipart/form-data");
                                                            client1.Execute(request1);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // This stretches to 480x800 without keeping the
                                                    // aspect ratio. A 1080x1920 source scales by about
                                                    // 0.444 across and 0.417 down.
                                                    var resized = new Bitmap(largeImage, new Size(480, 800));
                                                    using (var resizedv = new System.Drawing.Bitmap(largeImage, new Size(480, 800)))
                                                    {
                                                        try
                                                        {
                                                            Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = new Bitmap(resizedv); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = new Bitmap(resizedv); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = new Bitmap(resizedv); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = new Bitmap(resizedv); }));
                                                        }
                                                        catch { }
                                                        // Only the size of this output is compared with the
                                                        // budget, and when it fits these bytes are the
                                                        // upload.
                                                        byte[] imageBytes = Global.f.ToBmp16(resizedv);
                                                        if (Global.f.imagesize > 0)
                                                        {
                                                            int maxFileSize = Global.f.imagesize * 1024;
                                                            int quality = 100; // Start with the highest quality
                                                            byte[] compressedImageBytes;
                                                            // For the 480x800 frame it is the ToBmp16 length
                                                            // that is compared with the budget. When it fits,
                                                            // those bytes are what is posted.
                                                            if (imageBytes.Length > maxFileSize)
                                                            {
                                                                do
                                                                {
                                                                    using (MemoryStream msImage = new MemoryStream())
                                                                    {
                                                                        // Save image with current quality level
                                                                        ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                                        EncoderParameters encoderParams = new EncoderParameters(1);
                                                                        encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                                                        resizedv.Save(msImage, jpegCodec, encoderParams);

                                                                        // Update image bytes with compressed version
                                                                        compressedImageBytes = msImage.ToArray();
                                                                    }

                                                                    quality -= 5; // Reduce quality for the next iteration

                                                                    // Check if the compressed image size meets the threshold
                                                                    if (compressedImageBytes.Length <= maxFileSize)
                                                                    {
                                                                        break; // Exit the loop
                                                                    }

                                                                } while (quality > 0);
                                                            }
                                                            else
                                                            {
                                                                compressedImageBytes = imageBytes;
                                                            }
                                                            try
                                                            {
                                                                Global.mainform.label35.Invoke(new System.Action(() => { Global.mainform.label35.Visible = false; }));
                                                            }
                                                            catch { }
                                                            // Same endpoint, timeout and file naming as the
                                                            // exact-size path.
                                                            var client1 = new RestSharp.RestClient(Global.f.wifijpgApi1 + "");
                                                            client1.Timeout = 10000;
                                                            var request1 = new RestRequest(Method.POST);
                                                            request1.AlwaysMultipartFormData = true;
                                                            request1.AddFile("js", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "multipart/form-data");
                                                            client1.Execute(request1);
                                                        }
                                                        else
                                                        {
                                                            var resized1 = new Bitmap(resizedv, new Size(480, 800));
                                                            using (var resized11 = new System.Drawing.Bitmap(resizedv, new Size(480, 800)))
                                                            {
                                                                try
                                                                {
                                                                    Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = new Bitmap(resized11); }));
                                                                }
                                                                catch { }
                                                                try
                                                                {
                                                                    Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = new Bitmap(resized11); }));
                                                                }
                                                                catch { }
                                                                try
                                                                {
                                                                    Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = new Bitmap(resized11); }));
                                                                }
                                                                catch { }
                                                                try
                                                                {
                                                                    Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = new Bitmap(resized11); }));
                                                                }
                                                                catch { }
                                                                imageBytes = Global.f.ToBmp16(resized11);
                                                                if (Global.f.imagesize > 0)
                                                                {
                                                                    int maxFileSize = Global.f.imagesize * 1024;
                                                                    int quality = 100; // Start with the highest quality
                                                                    byte[] compressedImageBytes;
                                                                    if (imageBytes.Length > maxFileSize)
                                                                    {
                                                                        do
                                                                        {
                                                                            using (MemoryStream msImage = new MemoryStream())
                                                                            {
                                                                                // Save image with current quality level
                                                                                ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                                                EncoderParameters encoderParams = new EncoderParameters(1);
                                                                                encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                                                                resized1.Save(msImage, jpegCodec, encoderParams);

                                                                                // Update image bytes with compressed version
                                                                                compressedImageBytes = msImage.ToArray();
                                                                            }

                                                                            quality -= 5; // Reduce quality for the next iteration

                                                                            // Check if the compressed image size meets the threshold
                                                                            if (compressedImageBytes.Length <= maxFileSize)
                                                                            {
                                                                                break; // Exit the loop
                                                                            }

                                                                        } while (quality > 0);
                                                                    }
                                                                    else
                                                                    {
                                                                        compressedImageBytes = imageBytes;
                                                                    }
                                                                    try
                                                                    {
                                                                        Global.mainform.label35.Invoke(new System.Action(() => { Global.mainform.label35.Visible = false; }));
                                                                    }
                                                                    catch { }
                                                                    var client1 = new RestSharp.RestClient(Global.f.wifijpgApi1 + "");
                                                                    client1.Timeout = 10000;
                                                                    var request1 = new RestRequest(Method.POST);
                                                                    request1.AlwaysMultipartFormData = true;
                                                                    request1.AddFile("js", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "multipart/form-data");
                                                                    client1.Execute(request1);
                                                                }
                                                            }
                                                        }
                                                        try
                                                        {
                                                            resized.Dispose();
                                                        }
                                                        catch { }
                                                    }
                                                }
                                            }
                                            // 50 ms settle, as in the other HTTP branches.
                                            Thread.Sleep(50);
                                            Global.f.checkadflag1 = false;
                                            if (!Global.f.checkqrload)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        Thread.Sleep(50);
                                        Global.f.checkadflag1 = false;
                                        if (!Global.f.checkqrload)
                                        {
                                            Global.f.checkadflag1 = false;
                                            break;
                                        }
                                    }
                                    // Same hold rule as the other branches.
                                    if (Global.f.advertisementTime1 > 0)
                                    {
                                        Thread.Sleep(Global.f.advertisementTime1 * 1000);
                                    }
                                    else
                                    {
                                        Thread.Sleep(1000);
                                    }

                                    // As in the other sf101 branches, a missing file keeps the
                                    // flag raised through the hold, and this line is where it
                                    // comes down.
                                    Global.f.checkadflag1 = false;
                                }
                            }
                            catch
                            {
                                // A 1 s back-off, then back to the poll.
                                Thread.Sleep(1000);
                                Global.f.checkadflag1 = false;
                            }

                        }
                        else
                        {
                            // This branch takes every displayType not matched above, including an
                            // empty or unknown name. Its frame is 800x480 when portrait is false
                            // and 480x800 when it is true.
                            try
                            {
                                for (int i = 0; i < Global.f.adArray.Length; i++)
                                {
                                    // Here checkadflag1 is raised before the guards, unlike the
                                    // other branches. A guard that breaks lowers it again.
                                    Global.f.checkadflag1 = true;
                                    byte[] imageBytes = null;
                                    // portrait is read for each image, so changing it mid-cycle
                                    // switches the target size from the next image on.
                                    if (!Global.f.portrait)
                                    {
                                        // Blanking comes before the guards, so even an image that
                                        // a guard stops still clears the four previews.
                                        try
                                        {
                                            // In this branch the previews are blanked before every
                                            // image, not only once at the start.
                                            Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = null; }));
                                        }
                                        catch { }
                                        try
                                        {
                                            Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = null; }));
                                        }
                                        catch { }
                                        try
                                        {
                                            Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = null; }));
                                        }
                                        catch { }
                                        try
                                        {
                                            Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = null; }));
                                        }
                                        catch { }
                                        try
                                        {
                                            // These are the same per-image guards as the other
                                            // branches.
                                            if (Global.f.adArray == null)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                            if (Global.f.adArray.Length == 0)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                            if (Global.f.advertisementTime <= 0)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                            if (!Global.f.checkadflag)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                            if (!Global.f.checkqrload)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                            // A missing file skips to the settle and hold with
                                            // nothing uploaded.
                                            if (System.IO.File.Exists(Global.f.adArray[i].ToString()))
                                            {
                                                // An unreadable file throws here. The catch below
                                                // waits 50 ms, lowers the flag, and the hold still
                                                // runs.
                                                using (var largeImage = new System.Drawing.Bitmap(Global.f.adArray[i].ToString()))
                                                {
                                                    // An exact 800x480 source is only previewed.
                                                    if (largeImage.Width == 800 && largeImage.Height == 480)
                                                    {
                                                        try
                                                        {
                                                            Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                        }
                                                        catch { }
                                                    }
                                                    else
                                                    {
                                                        // This stretches to 800x480 without keeping the
                                                        // aspect ratio. A 1080x1920 source scales by about
                                                        // 0.741 across and 0.25 down.
                                                        var resized = new Bitmap(largeImage, new Size(800, 480));
                                                        // Two 800x480 copies are made. resized1 is the one
                                                        // previewed, encoded and uploaded, and its using
                                                        // releases it.
                                                        using (var resized1 = new System.Drawing.Bitmap(largeImage, new Size(800, 480)))
                                                        {
                                                            try
                                                            {
                                                                Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = new Bitmap(resized1); }));
                                                            }
                                                            catch { }
                                                            try
                                                            {
                                                                Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = new Bitmap(resized1); }));
                                                            }
                                                            catch { }
                                                            try
                                                            {
                                                                Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = new Bitmap(resized1); }));
                                                            }
                                                            catch { }
                                                            try
                                                            {
                                                                Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = new Bitmap(resized1); }));
                                                            }
                                                            catch { }
                                                            byte[] imageBytes1;
                                                            using (MemoryStream ms = new MemoryStream())
                                                            {
                                                                // Only this default-quality encode decides whether
                                                                // the quality loop runs.
                                                                resized1.Save(ms, ImageFormat.Jpeg);
                                                                imageBytes1 = ms.ToArray();
                                                            }
                                                            // There is no imagesize > 0 test in this branch. An
                                                            // imagesize of 0 gives a budget of 0 bytes, so every
                                                            // quality from 100 down to 5 is tried and the
                                                            // quality 5 result is uploaded. An imagesize of 50
                                                            // gives 51200 bytes.
                                                            int maxFileSize = Global.f.imagesize * 1024;
                                                            int quality = 100; // Start with the highest quality
                                                            byte[] compressedImageBytes;
                                                            // For imagesize 50 (51200 bytes), a 48000-byte
                                                            // default JPEG is uploaded unchanged, and a
                                                            // 60000-byte one starts the loop at quality 100.
                                                            if (imageBytes1.Length > maxFileSize)
                                                            {
                                                                do
                                                                {
                                                                    using (MemoryStream msImage = new MemoryStream())
                                                                    {
                                                                        // Save image with current quality level
                                                                        ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                                        EncoderParameters encoderParams = new EncoderParameters(1);
                                                                        encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                                                        resized1.Save(msImage, jpegCodec, encoderParams);

                                                                        // Update image compressed image bytes with compressed version
                                                                        compressedImageBytes = msImage.ToArray();
                                                                    }

                                                                    quality -= 5; // Reduce quality for the next iteration

                                                                    // Check if the compressed image size meets the threshold
                                                                    if (compressedImageBytes.Length <= maxFileSize)
                                                                    {
                                                                        break; // Exit the loop
                                                                    }

                                                                } while (quality > 0);
                                                            }
                                                            else
                                                            {
                                                                // Within budget, the default-quality JPEG goes out
                                                                // unchanged.
                                                                compressedImageBytes = imageBytes1;
                                                            }
                                                            try
                                                            {
                                                                Global.mainform.label35.Invoke(new System.Action(() => { Global.mainform.label35.Visible = false; }));
                                                            }
                                                            catch { }
                                                            // Uploads go to wifijpgApi1, with the same 10 s
                                                            // timeout and an unread response.
                                                            var client1 = new RestSharp.RestClient(Global.f.wifijpgApi1 + "");
                                                            client1.Timeout = 10000;
                                                            var request1 = new RestRequest(Method.POST);
                                                            request1.AlwaysMultipartFormData = true;
                                                            request1.AddFile("js", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "multipart/form-data");
                                                            // Unlike in the sf101 branches, every source that is
                                                            // not already 800x480 ends in an upload here,
                                                            // whatever imagesize is.
                                                            client1.Execute(request1);
                                                        }
                                                    }
                                                }
                                            }
                                            // 50 ms settle, as in the other HTTP branches.
                                            Thread.Sleep(50);
                                            Global.f.checkadflag1 = false;
                                            if (!Global.f.checkqrload)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                        }
                                        catch
                                        {
                                            Thread.Sleep(50);
                                            Global.f.checkadflag1 = false;
                                            if (!Global.f.checkqrload)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                        }
                                        // Same hold rule as the other branches.
                                        if (Global.f.advertisementTime1 > 0)
                                        {
                                            Thread.Sleep(Global.f.advertisementTime1 * 1000);
                                        }
                                        else
                                        {
                                            Thread.Sleep(1000);
                                        }
                                        // No checkqrload test follows the hold; the next image's
                                        // guards catch a cleared flag.
                                        Global.f.checkadflag1 = false;
                                    }
                                    else
                                    {
                                        // The portrait path mirrors the landscape one with the
                                        // frame turned to 480x800.
                                        try
                                        {
                                            Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = null; }));
                                        }
                                        catch { }
                                        try
                                        {
                                            Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = null; }));
                                        }
                                        catch { }
                                        try
                                        {
                                            Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = null; }));
                                        }
                                        catch { }
                                        try
                                        {
                                            Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = null; }));
                                        }
                                        catch { }
                                        try
                                        {
                                            // These are the same per-image guards as the landscape
                                            // path.
                                            if (Global.f.adArray == null)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                            if (Global.f.adArray.Length == 0)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                            if (Global.f.advertisementTime <= 0)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                            if (!Global.f.checkadflag)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                            if (!Global.f.checkqrload)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                            if (System.IO.File.Exists(Global.f.adArray[i].ToString()))
                                            {
                                                // The portrait path decodes and size-tests in the
                                                // same way, so only an exact 480x800 file avoids the
                                                // stretch. An 800x480 file is treated like any other
                                                // size.
                                                using (var largeImage = new System.Drawing.Bitmap(Global.f.adArray[i].ToString()))
                                                {
                                                    // An exact 480x800 source is only previewed.
                                                    if (largeImage.Width == 480 && largeImage.Height == 800)
                                                    {
                                                        try
                                                        {
                                                            Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = new Bitmap(largeImage); }));
                                                        }
                                                        catch { }
                                                    }
                                                    else
                                                    {
                                                        // This stretches to 480x800 without keeping the
                                                        // aspect ratio. An 800x480 source is squeezed to 0.6
                                                        // across and stretched to about 1.667 down.
                                                        var resized = new Bitmap(largeImage, new Size(480, 800));
                                                        // resized1 here is 480x800. Apart from that size,
                                                        // the portrait path repeats the landscape steps and
                                                        // posts to wifijpgApi1.
                                                        using (var resized1 = new System.Drawing.Bitmap(largeImage, new Size(480, 800)))
                                                        {
                                                            try
                                                            {
                                                                Global.busy21.pictureBox1.Invoke(new System.Action(() => { Global.busy21.pictureBox1.BackgroundImage = new Bitmap(resized1); }));
                                                            }
                                                            catch { }
                                                            try
                                                            {
                                                                Global.busy21Cash.pictureBox1.Invoke(new System.Action(() => { Global.busy21Cash.pictureBox1.BackgroundImage = new Bitmap(resized1); }));
                                                            }
                                                            catch { }
                                                            try
                                                            {
                                                                Global.petPooja.pictureBox1.Invoke(new System.Action(() => { Global.petPooja.pictureBox1.BackgroundImage = new Bitmap(resized1); }));
                                                            }
                                                            catch { }
                                                            try
                                                            {
                                                                Global.mainform.pictureBox1.Invoke(new System.Action(() => { Global.mainform.pictureBox1.BackgroundImage = new Bitmap(resized1); }));
                                                            }
                                                            catch { }
                                                            byte[] imageBytes1;
                                                            using (MemoryStream ms = new MemoryStream())
                                                            {
                                                                // Only this default-quality encode decides whether
                                                                // the quality loop runs.
                                                                resized1.Save(ms, ImageFormat.Jpeg);
                                                                imageBytes1 = ms.ToArray();
                                                            }
                                                            // Same budget rule as the landscape path, including
                                                            // the 0-byte budget when imagesize is 0.
                                                            int maxFileSize = Global.f.imagesize * 1024;
                                                            // A negative imagesize gives a negative budget, so
                                                            // even the quality 5 encode fails the size test and
                                                            // is uploaded after 20 attempts.
                                                            int quality = 100; // Start with the highest quality
                                                            byte[] compressedImageBytes;
                                                            if (imageBytes1.Length > maxFileSize)
                                                            {
                                                                do
                                                                {
                                                                    using (MemoryStream msImage = new MemoryStream())
                                                                    {
                                                                        // Save image with current quality level
                                                                        ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                                                                        EncoderParameters encoderParams = new EncoderParameters(1);
                                                                        encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                                                        resized1.Save(msImage, jpegCodec, encoderParams);

                                                                        // Update image compressed image bytes with compressed version
                                                                        compressedImageBytes = msImage.ToArray();
                                                                    }

                                                                    quality -= 5; // Reduce quality for the next iteration

                                                                    // Check if the compressed image size meets the threshold
                                                                    if (compressedImageBytes.Length <= maxFileSize)
                                                                    {
                                                                        break; // Exit the loop
                                                                    }

                                                                } while (quality > 0);
                                                            }
                                                            else
                                                            {
                                                                compressedImageBytes = imageBytes1;
                                                            }
                                                            try
                                                            {
                                                                Global.mainform.label35.Invoke(new System.Action(() => { Global.mainform.label35.Visible = false; }));
                                                            }
                                                            catch { }
                                                            // Same endpoint, timeout and file naming as the
                                                            // landscape path.
                                                            var client1 = new RestSharp.RestClient(Global.f.wifijpgApi1 + "");
                                                            client1.Timeout = 10000;
                                                            var request1 = new RestRequest(Method.POST);
                                                            request1.AlwaysMultipartFormData = true;
                                                            request1.AddFile("js", compressedImageBytes, DateTime.Now.Ticks + ".jpg", "multipart/form-data");
                                                            client1.Execute(request1);
                                                        }
                                                    }
                                                }
                                            }
                                            // 50 ms settle, as in the other HTTP branches.
                                            Thread.Sleep(50);
                                            Global.f.checkadflag1 = false;
                                            if (!Global.f.checkqrload)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                        }
                                        catch
                                        {
                                            Thread.Sleep(50);
                                            Global.f.checkadflag1 = false;
                                            if (!Global.f.checkqrload)
                                            {
                                                Global.f.checkadflag1 = false;
                                                break;
                                            }
                                        }
                                        // Same hold rule as the other branches.
                                        if (Global.f.advertisementTime1 > 0)
                                        {
                                            Thread.Sleep(Global.f.advertisementTime1 * 1000);
                                        }
                                        else
                                        {
                                            Thread.Sleep(1000);
                                        }
                                        Global.f.checkadflag1 = false;
                                    }
                                }
                            }
                            catch
                            {
                                // A 1 s back-off, then back to the poll.
                                Thread.Sleep(1000);
                                Global.f.checkadflag1 = false;
                            }
                        }
                    }
                    else
                    {
                        // For the three ttl names nothing is sent or shown. These checks only
                        // lower checkadflag1, and the loop returns to the 500 ms poll.
                        try
                        {
                            // The null test comes first so that the Length read in the next test
                            // cannot throw.
                            if(Global.f.adArray == null)
                            {
                                Global.f.checkadflag1 = false;
                            }
                            else if(Global.f.adArray.Length == 0)
                            {
                                Global.f.checkadflag1 = false;
                            }
                            else if (Global.f.advertisementTime <= 0)
                            {
                                Global.f.checkadflag1 = false;
                            }
                        }
                        catch
                        {
                            // A failure here waits 1 s before the next poll.
                            Thread.Sleep(1000);
                            // A failure in these checks adds 1 s to the usual 500 ms before the
                            // next poll.
                            Global.f.checkadflag1 = false;
                        }
                    }
                }
            }
            catch (ObjectDisposedException ex)
            {
                // Any of these catches ends the method after lowering checkadflag1, and the worker
                // does not restart itself.
                Global.f.checkadflag1 = false;
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                // ThreadAbortException is raised again automatically at the end of this catch, so
                // the abort still completes; the flag is lowered first.
                Global.f.checkadflag1 = false;
            }
            catch (System.Exception ex)
            {
                // Whatever else escapes the loop also ends the thread here, with checkadflag1
                // lowered.
                Global.f.checkadflag1 = false;
            }
        }
    }
}
