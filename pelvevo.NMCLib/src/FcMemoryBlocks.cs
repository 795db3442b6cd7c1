/*
 * Memory-expansion settings: an enable flag plus exactly 64 FcBlock slots. The constructor fills
 * every slot and the setter pads any it does not fill, so ToNative can always convert all 64 slots
 * into a native array of the same length.
 */
using pelvevo.NMCLib.Native;
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// メモリー展開設定情報を管理するクラス
    /// </summary>
    public class FcMemoryBlocks
    {
        /// <summary>
        /// Slot count shared by the managed array and the native NMC_FC_BLOCK array built in
        /// ToNative.
        /// </summary>
        private const int MaxBlockSize = 64;

        /// <summary>
        /// This array is never null and always holds MaxBlockSize entries.
        /// </summary>
        private FcBlock[] blocks;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcMemoryBlocks()
        {
            Enable = false;
            // Each slot gets its own default FcBlock, so no entry starts as null.
            blocks = new FcBlock[MaxBlockSize];
            for (int i = 0; i < MaxBlockSize; i++)
            {
                blocks[i] = new FcBlock();
            }
        }

        /// <summary>
        /// メモリー展開の有効/無効を指定する値を取得、設定します。
        /// true:有効 false:無効
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// メモリー展開を行うブロックを複数指定する構造体を取得、設定します。
        /// 無効、ファイルフォーマットがAVCHDの場合は指定不要。
        /// </summary>
        public IEnumerable<FcBlock> Blocks
        {
            get
            {
                // Returns the internal array itself. Changes made to the FcBlock objects it yields
                // are therefore seen by ToNative.
                return this.blocks;
            }
            set
            {
                // Only the first 64 items are taken. With shorter input, the slots after it are
                // reset to empty blocks. A null value throws.
                int count = Math.Min(value.Count(), MaxBlockSize);
                // The stored entries are the caller's own FcBlock objects, not copies. A null
                // element would make ToNative throw later.
                for (int i = 0; i < count; i++)
                {
                    this.blocks[i] = value.ElementAt(i);
                }
                // For example, if 3 blocks are supplied, slots 0 to 2 take them and slots 3 to 63
                // get fresh defaults, which replaces anything set there before.
                for (int i = count; i < MaxBlockSize; i++)
                {
                    this.blocks[i] = new FcBlock();
                }
            }
        }

        /// <summary>
        /// NMC_FC_MEMORY_BLOCKSにこのオブジェクトの値を設定して返します。
        /// </summary>
        internal NMC_FC_MEMORY_BLOCKS ToNative()
        {
            // The enable flag becomes 1 or 0.
            var obj = new NMC_FC_MEMORY_BLOCKS
            {
                Enable = Enable == true ? 1 : 0,
            };

            int i = 0;
            // The native array always has 64 entries. Unused slots carry the default values of an
            // FcBlock.
            obj.Blocks = new NMC_FC_BLOCK[MaxBlockSize];
            foreach (var block in this.Blocks)
            {
                obj.Blocks[i] = block.ToNative();
                if (i++ >= MaxBlockSize)
                {
                    break;
                }
            }
            return obj;
        }
    }
}
