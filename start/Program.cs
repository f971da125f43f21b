// The host's part of a start, as Android does it when the launcher icon is tapped: it creates the
// application (with a null handle), calls OnCreate, launches MainActivity with the launcher's intent,
// and hands the console to the stand-in device (stubs/Android/Host/Device.cs).
using System;
using Android.Content;
using Android.Host;
using Android.Runtime;
using TelvaRio.Droid;
using TelvaRio.Droid.Activities;

var device = new Device();
device.Run(() => new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate());
device.Launch(new MainActivity(), new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
device.Console(Console.In, Console.Out);
