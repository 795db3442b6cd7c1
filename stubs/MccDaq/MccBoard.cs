// Stand-in for the MCC Universal Library (MccDaq), which no registry here serves: a machine with no MCC board installed, so every board call reports a bad board number.
using System;

namespace MccDaq
{
    public enum FunctionType { AiFunction = 1, AoFunction = 2 }

    public enum DaqStatus : short { Idle = 0, Running = 1 }

    [Flags]
    public enum ScanOptions { Default = 0, Background = 0x1, Continuous = 0x2 }

    public class ErrorInfo
    {
        public enum ErrorCode { NoErrors = 0, BadBoard = 1 }

        public ErrorInfo(ErrorCode value, string message)
        {
            Value = value;
            Message = message;
        }

        public ErrorCode Value { get; }
        public string Message { get; }

        internal static ErrorInfo NoBoard(int boardNumber) => new ErrorInfo(ErrorCode.BadBoard, $"Invalid board number {boardNumber}: no board is installed.");
    }

    public class BoardConfig
    {
        private readonly int _boardNumber;

        internal BoardConfig(int boardNumber) => _boardNumber = boardNumber;

        public ErrorInfo GetNumAdChans(out int count)
        {
            count = 0;
            return ErrorInfo.NoBoard(_boardNumber);
        }

        public ErrorInfo GetNumDaChans(out int count)
        {
            count = 0;
            return ErrorInfo.NoBoard(_boardNumber);
        }

        public ErrorInfo GetAdResolution(out int resolution)
        {
            resolution = 0;
            return ErrorInfo.NoBoard(_boardNumber);
        }

        public ErrorInfo GetDacResolution(out int resolution)
        {
            resolution = 0;
            return ErrorInfo.NoBoard(_boardNumber);
        }
    }

    public class MccBoard
    {
        public MccBoard(int boardNumber)
        {
            BoardNum = boardNumber;
            BoardConfig = new BoardConfig(boardNumber);
        }

        public int BoardNum { get; }
        public BoardConfig BoardConfig { get; }

        private ErrorInfo NoBoard() => ErrorInfo.NoBoard(BoardNum);

        public ErrorInfo AIn(int channel, Range range, out ushort dataValue)
        {
            dataValue = 0;
            return NoBoard();
        }

        public ErrorInfo AOut(int channel, Range range, ushort dataValue) => NoBoard();

        public ErrorInfo AInScan(int lowChannel, int highChannel, int count, ref int rate, Range range, IntPtr memHandle, ScanOptions options) => NoBoard();

        public ErrorInfo GetStatus(out short status, out int curCount, out int curIndex, FunctionType functionType)
        {
            status = (short)DaqStatus.Idle;
            curCount = 0;
            curIndex = -1;
            return NoBoard();
        }

        public ErrorInfo StopBackground(FunctionType functionType) => NoBoard();

        public ErrorInfo ToEngUnits(Range range, ushort dataValue, out float engUnits)
        {
            engUnits = 0;
            return NoBoard();
        }

        public ErrorInfo ToEngUnits32(Range range, uint dataValue, out double engUnits)
        {
            engUnits = 0;
            return NoBoard();
        }

        public ErrorInfo FromEngUnits(Range range, float engUnits, out ushort dataValue)
        {
            dataValue = 0;
            return NoBoard();
        }
    }

    /// <summary>
    /// Memory buffers for background scans, taken from unmanaged memory.
    /// </summary>
    public static class MccService
    {
        private static readonly ErrorInfo Ok = new ErrorInfo(ErrorInfo.ErrorCode.NoErrors, "No error has occurred.");

        /// <summary>
        /// An allocation that fails throws OutOfMemoryException here from AllocHGlobal, unlike the
        /// Universal Library, which returns a zero handle.
        /// </summary>
        public static IntPtr WinBufAllocEx(int count) => System.Runtime.InteropServices.Marshal.AllocHGlobal(count * sizeof(ushort));

        public static IntPtr WinBufAlloc32Ex(int count) => System.Runtime.InteropServices.Marshal.AllocHGlobal(count * sizeof(uint));

        public static ErrorInfo WinBufFreeEx(IntPtr memHandle)
        {
            if (memHandle != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(memHandle);
            return Ok;
        }

        public static unsafe ErrorInfo WinBufToArray(IntPtr memHandle, ushort[] dataArray, int firstPoint, int count)
        {
            new ReadOnlySpan<ushort>((ushort*)memHandle + firstPoint, count).CopyTo(dataArray);
            return Ok;
        }

        public static unsafe ErrorInfo WinBufToArray32(IntPtr memHandle, uint[] dataArray, int firstPoint, int count)
        {
            new ReadOnlySpan<uint>((uint*)memHandle + firstPoint, count).CopyTo(dataArray);
            return Ok;
        }
    }
}
