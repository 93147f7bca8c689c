/*
 * Keeps a list of register blocks; Add, Insert and the indexer fold each new block into the list.
 * The new block absorbs every stored block with the same function code and override that it
 * contains, overlaps or touches, and is then appended. After each merge, any block longer than 125
 * addresses is cut into consecutive 125-address chunks. Remove cuts a target out of the one block
 * containing it. ReduceWith can fill gaps between existing blocks but keeps each result within the
 * span of blocks already present. The remaining IList members pass straight to the inner list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ModbusCommander
{
    public class RegisterBlockDefinitionCollection : IList<RegisterBlockDefinition>
    {
        private List<RegisterBlockDefinition> blocks;

        public RegisterBlockDefinitionCollection() 
        {
            // 125 matches the chunk size used by SplitLargeBlocks.
            blocks = new List<RegisterBlockDefinition>(125);
        }

        public RegisterBlockDefinitionCollection(int initialCapacity)
        {
            blocks = new List<RegisterBlockDefinition>(initialCapacity);
        }


        /// <summary>
        /// Each element goes through Add, so overlapping or touching input blocks end up merged
        /// rather than copied one to one.
        /// </summary>
        public RegisterBlockDefinitionCollection(IEnumerable<RegisterBlockDefinition> collection) 
        {
            blocks = new List<RegisterBlockDefinition>(125);
            foreach (RegisterBlockDefinition block in collection)
            {
                Add(block);
            }
        }

        /// <summary>
        /// Uses the block-level Overlaps, so a block that only touches a stored one with the same
        /// function code and override also returns true.
        /// </summary>
        public bool Overlaps(RegisterBlockDefinition block)
        {
            foreach (RegisterBlockDefinition kept in blocks)
                if (kept.Overlaps(block))
                    return true;
            return false;
        }

        private void Merge(RegisterBlockDefinition target)
        {
            // Brute force foreach comparison which probably isn't the best way to do this
            // But hopefully we don't have a whole lot of conflicting/adjacent stuff
            for (int i = 0; i < blocks.Count; i++)
            {
                RegisterBlockDefinition kept = blocks[i];
                // A stored block wholly inside the target is dropped without changing the target.
                if (target.Contains(kept))
                {
                    blocks.Remove(kept);
                    i = -1;
                }
                else if (target.Overlaps(kept) || target.AdjacentTo(kept))
                {
                    // Resetting i restarts the scan, because the grown target may now reach blocks
                    // already passed. Stored 0/125 and 125/125 plus a new 10/1 become 0/125, then
                    // 0/250 on the rescan, which SplitLargeBlocks cuts back into the same two
                    // chunks.
                    target = target.Merge(kept);
                    blocks.Remove(kept);
                    i = -1;
                }
            }
            // Appended at the end, so list order follows the order of merges, not addresses.
            blocks.Add(target);
            SplitLargeBlocks();
        }

        private void SplitLargeBlocks()
        {
            ushort max_block_size = 125;
            for (int i = 0; i < blocks.Count; i++)
            {
                RegisterBlockDefinition block = blocks[i];
                // Each oversized block is replaced in place by its first 125 addresses. The rest
                // goes right after it and is checked again by the while loop, so 0/300 becomes
                // 0/125, 125/125 and 250/50 in that order.
                while (block.Length > max_block_size)
                {
                    RegisterBlockDefinition block1 = new RegisterBlockDefinition(block.Address, max_block_size, block.FunctionCode, block.OverrideModbusAddress);
                    RegisterBlockDefinition block2 = new RegisterBlockDefinition((ushort)(block.Address + max_block_size), (ushort)(block.Length - max_block_size), block.FunctionCode, block.OverrideModbusAddress);
                    blocks.Remove(block);
                    blocks.Insert(i++, block1);
                    block = block2;
                    blocks.Insert(i, block);
                }
            }
        }

        /// <summary>
        /// Merges target, then shrinks each result to the span of the earlier blocks it contains or
        /// overlaps, clipped to its own range, and drops results that match no earlier block. With
        /// 0/10 and 20/10 stored, target 5/20 joins them into 0/30, while a lone target 100/5 is
        /// added and removed again.
        /// </summary>
        public void ReduceWith(RegisterBlockDefinition target)
        {
            // Snapshot of the blocks before the merge; each merged result is measured against it.
            List<RegisterBlockDefinition> original = new List<RegisterBlockDefinition>(blocks);
            Merge(target);

            for (int i = 0; i < blocks.Count; i++)
            {
                RegisterBlockDefinition check = blocks[i];

                bool match = false;
                ushort start = ushort.MaxValue;
                ushort end = 0;
                foreach (RegisterBlockDefinition orig in original)
                {
                    // Contains and Overlaps also require the same function code and override, so
                    // earlier blocks of another kind never match.
                    if (check.Contains(orig))
                    {
                        match = true;
                        if (orig.Address < start)
                            start = orig.Address;
                        if ((orig.Address + orig.Length - 1) > end)
                            end = (ushort)(orig.Address + orig.Length - 1);
                    }
                    else if (check.Overlaps(orig))
                    {
                        match = true;

                        ushort o_start = orig.Address;
                        ushort o_end = (ushort)(orig.Address + orig.Length - 1);
                        ushort c_start = check.Address;
                        ushort c_end = (ushort)(check.Address + check.Length - 1);

                        // An earlier block reaching before this result cannot move start below the
                        // result's own first address; the end is clamped the same way at its last
                        // address.
                        if (o_start < start)
                        {
                            if (o_start < c_start)
                                start = c_start;
                            else
                                start = o_start;
                        }
                        if (o_end > end)
                        {
                            if (o_end > c_end)
                                end = c_end;
                            else
                                end = o_end;
                        }
                    }
                }
                if (!match)
                {
                    blocks.Remove(check);
                    // Steps back so the element shifted into slot i is not skipped.
                    i--;
                }
                else
                {
                    blocks[i] = new RegisterBlockDefinition(start, (ushort)(end - start + 1), check.FunctionCode, check.OverrideModbusAddress);
                }
            }

            OnModify();
        }

        /// <summary>
        /// Needs one stored block covering all of block, so 120/10 spanning chunks 0/125 and
        /// 125/125 returns false.
        /// </summary>
        public bool Contains(RegisterBlockDefinition block)
        {
            foreach (RegisterBlockDefinition current in blocks)
                if (current.Contains(block))
                    return true;
            return false;
        }

        public void Add(RegisterBlockDefinition item)
        {
            Merge(item);
            OnModify();
        }
        /// <summary>
        /// The first block containing target is removed and its remaining pieces are appended at
        /// the end. Returns false, changing nothing, when no single block contains target.
        /// </summary>
        public bool Remove(RegisterBlockDefinition target)
        {
            for (int i = 0; i < blocks.Count; i++)
            {
                RegisterBlockDefinition block = blocks[i];
                if (block.Contains(target))
                {
                    RegisterBlockDefinition[] splits = block.Split(target);
                    blocks.Remove(block);
                    foreach (RegisterBlockDefinition split in splits)
                        blocks.Add(split);
                    return true;
                }
            }
            OnModify();
            return false;
        }

        /// <summary>
        /// The index is ignored; the item is merged exactly as Add does.
        /// </summary>
        public void Insert(int index, RegisterBlockDefinition item)
        {
            Merge(item);
            OnModify();
        }

        public RegisterBlockDefinition this[int index]
        {
            get { return blocks[index]; } 
            // The setter ignores index and merges value like Add, leaving the element at index in
            // place.
            set { Merge(value); OnModify(); }
        }

        protected void OnModify()
        {
        }

        /// <summary>
        /// List.IndexOf uses the value Equals, so any block with the same four fields matches.
        /// </summary>
        public int IndexOf(RegisterBlockDefinition item)
        {
            return blocks.IndexOf(item);
        }

        // Doesn't support spliting of blocks - just removes the target from the collection
        public void RemoveAt(int index)
        {
            blocks.RemoveAt(index);
        }

        public void Clear()
        {
            blocks.Clear();
        }

        public void CopyTo(RegisterBlockDefinition[] array, int arrayIndex)
        {
            blocks.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return blocks.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Every change goes through the inner List, so changing the collection while enumerating
        /// makes this enumerator throw.
        /// </summary>
        public IEnumerator<RegisterBlockDefinition> GetEnumerator()
        {
            return blocks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return blocks.GetEnumerator();
        }
    }
}
