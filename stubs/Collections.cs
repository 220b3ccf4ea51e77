// Stands in for the Unity engine's Unity.Collections, Unity.Jobs and Unity.Burst: native arrays on
// unmanaged memory, and jobs that run at once, in order, on the calling thread.
using System;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator { Persistent }
    public enum NativeArrayOptions { ClearMemory }

    [AttributeUsage(AttributeTargets.Field)] public sealed class ReadOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class WriteOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class NativeDisableParallelForRestrictionAttribute : Attribute { }

    /// <summary>A fixed-length array on native memory; copies share it, as jobs' copies do.</summary>
    public unsafe struct NativeArray<T> : IDisposable where T : unmanaged
    {
        internal T* buffer;
        public int Length { get; }

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            buffer = (T*)NativeMemory.AllocZeroed((nuint)length, (nuint)sizeof(T));
            Length = length;
        }

        public T this[int index]
        {
            get => buffer[CheckIndex(index)];
            set => buffer[CheckIndex(index)] = value;
        }

        int CheckIndex(int index) => (uint)index < (uint)Length ? index : throw new IndexOutOfRangeException($"Index {index} is out of range of '{Length}' Length.");

        public void Dispose()
        {
            NativeMemory.Free(buffer);
            buffer = null;
        }
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class UnsafeUtility
    {
        public static void MemClear(void* destination, long size) => NativeMemory.Clear(destination, (nuint)size);
    }

    public static unsafe class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeArray<T> nativeArray) where T : unmanaged => nativeArray.buffer;
    }
}

namespace Unity.Jobs
{
    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    /// <summary>Jobs have finished when Schedule returns, so there is nothing to wait for.</summary>
    public struct JobHandle
    {
        public void Complete() { }
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++)
                jobData.Execute(i);
            return default;
        }
    }
}

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Struct)] public sealed class BurstCompileAttribute : Attribute { }
}
