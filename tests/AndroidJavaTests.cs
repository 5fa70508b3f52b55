/*
 * Xunit tests for the Java bridge helpers: package name, UUID, ByteBuffer, NativeThread, and
 * freeing pointers through AndroidPtr. The AndroidPhone helper polls a condition and is also used
 * by the Bluetooth tests. Stoppable is a game-side class registered under a Java class name, and
 * the Start2 test reads its static counters.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.App;
using Android.Os;
using Java.Nio;
using Java.Util;
using UnityEngine;
using Xunit;
using Sim = JavaSide;

static class AndroidPhone
{
    public static void Until(Func<bool> done)
    {
        // Polls up to 500 times at 10 ms, about 5 seconds, then asserts, so a timeout fails the
        // test.
        for (int i = 0; i < 500 && !done(); i++)
            Thread.Sleep(10);
        Assert.True(done());
    }
}

/// <summary>A game's own Java runnable that can be stopped.</summary>
[Sim.JavaClass("test.Stoppable")]
public class Stoppable : Sim.JObject, Sim.Runnable
{
    public static int runs, stops;
    public void run() { Interlocked.Increment(ref runs); }
    public void stop() { stops++; }
}

[Collection("Android phone")]
public class AndroidJavaTests
{
    const string Text = "0000ffe1-0000-1000-8000-00805f9b34fb";

    public AndroidJavaTests() { Sim.Phone.Reset(); }

    [Fact]
    public void Java_helpers_work_through_the_bridge()
    {
        Sim.Phone.PackageName = "com.test.app";
        Assert.Equal("com.test.app", Activity.currentActivity.GetPackageName());

        UUID uuid = UUID.FromString(Text);
        // UUID text in upper case gives an equal Java UUID.
        Assert.True(uuid.unityPtr.Call<bool>("equals", UUID.FromString(Text.ToUpper()).unityPtr));
        ByteBuffer buffer = ByteBuffer.AllocateDirect(5);
        for (int i = 0; i < 600; i++) // each call frees its JNI local reference
            Assert.Equal(new byte[5], buffer.Clear().Array());

        int ranOn = 0;
        NativeThread thread = new NativeThread(() => ranOn = Environment.CurrentManagedThreadId);
        thread.Start();
        AndroidPhone.Until(() => ranOn != 0);
        Assert.NotEqual(Environment.CurrentManagedThreadId, ranOn);
        thread.Abort();

        IDisposable ptr = uuid;
        // Freeing through the interface clears the caller's reference and leaves the UUID wrapper
        // null inside.
        AndroidPtr.Free(ref ptr);
        Assert.Null(ptr);
        Assert.True(uuid.IsNull);
    }

    [Fact]
    public void UUID_FromString_leaves_empty_text_alone()
    {
        Assert.Null(UUID.FromString(""));
        UUID kept = UUID.FromString(Text);
        UUID.FromString(ref kept, null);
        Assert.NotNull(kept);

        UUID[] uuids = { kept, null, null };
        // An empty string leaves slot 0 as it was, the second string fills slot 1, and slot 2,
        // which has no string, stays null.
        UUID.FromString(uuids, new[] { "", Text });
        Assert.Same(kept, uuids[0]);
        Assert.True(uuids[1].unityPtr.Call<bool>("equals", kept.unityPtr));
        Assert.Null(uuids[2]);
    }

    [Fact]
    public void NativeThread_restart_and_abort_stop_the_running_loop()
    {
        ConcurrentDictionary<int, int> runs = new ConcurrentDictionary<int, int>();
        NativeThread thread = new NativeThread(() => runs.AddOrUpdate(Environment.CurrentManagedThreadId, 1, (id, n) => n + 1));
        thread.StartLoop();
        AndroidPhone.Until(() => runs.Count == 1);
        thread.StartLoop();
        // A second StartLoop runs on another thread, so the dictionary gains a second key.
        AndroidPhone.Until(() => runs.Count == 2);
        thread.Abort();
        Thread.Sleep(100);

        string counts = string.Join(",", runs.Values);
        Thread.Sleep(50);
        // Two snapshots 50 ms apart being equal show that no loop kept running after Abort.
        Assert.Equal(counts, string.Join(",", runs.Values));
    }

    [Fact]
    public void NativeThread_Start2_posts_the_Java_runnable_and_Abort_stops_it()
    {
        NativeThread thread = new NativeThread(new AndroidJavaObject("test.Stoppable"));
        thread.Start2();
        AndroidPhone.Until(() => Stoppable.runs == 1);
        thread.Abort();
        // Abort called the runnable's stop method exactly once.
        Assert.Equal(1, Stoppable.stops);
    }
}
