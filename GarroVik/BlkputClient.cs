/*
 * Lays out a task's file as fixed-size blocks, records each block's index, offset and length in
 * the task's BlkputExtra, and then passes the task to an S3 or Qiniu client. The constructor picks
 * the block size and the client kind from the task's CloudType. Start builds the block list and
 * starts a new client. Stop ends that client. Blocks already recorded on the task are kept, so a
 * second Start reuses earlier entries.
 */
using GarroVik.Qiniu;
using GarroVik.S3;
using System;

namespace GarroVik
{
    public class BlkputClient
    {
        private TaskInfo _task = null;
        private IClient _client = null;
        private bool _isAmazon = false;

        public event TaskActionDelegate TaskUpdate;
        public long BlockSize = 4 * 1024 * 1024; //4MB


        public BlkputClient(TaskInfo task, TaskActionDelegate taskUpdate = null)
        {
            if (taskUpdate != null)
            {
                TaskUpdate = taskUpdate;
            }

            _isAmazon = false;
            _task = task;

            // "a" selects S3 with AWSBlockSize and "q" selects Qiniu. Any other value marks the
            // task Failed, but the object is still built, and Start would then use Qiniu with the
            // default 4 MB block size.
            switch (_task.CloudType)
            {
                case "a":
                    _isAmazon = true;
                    BlockSize = (int)AirConfig.Shares.AWSBlockSize;
                    break;
                case "q":
                    BlockSize = (int)AirConfig.Shares.QiniuBlockSize;
                    break;
                default:
                    _task.Status = TaskStatusEnum.Failed;
                    break;
            }

        }

        public void Start()
        {
            long fsize = _task.FileSize;

            int blockCount = block_count(fsize);

            if (_task.BlockExtra == null)
            {
                _task.BlockExtra = new BlkputExtra(3);
            }

            if (_task.BlockExtra.Blocks == null || _task.BlockExtra.Blocks.Length != blockCount
                || (blockCount > 1 && _task.BlockExtra.Blocks[0] != null && _task.BlockExtra.Blocks[0].Length != BlockSize))
            {
                // The block array is sized on first start, and again when FileSize or BlockSize
                // has changed since, so the count and the stored lengths match.
                _task.BlockExtra.Blocks = new BlkputRet[blockCount];
            }

            long blockSize = BlockSize;

            for (int i = 0; i < blockCount; i++)
            {
                // The last block takes the remainder. For example, a 10 MB file with 4 MB blocks
                // gives 3 blocks, and the last one is 10 - 8 = 2 MB long.
                if (i == (blockCount - 1))
                {
                    blockSize = _task.FileSize - (i * BlockSize);
                }

                // Entries that already exist are left as they are, so any state stored in them
                // from an earlier run is kept.
                if (_task.BlockExtra.Blocks[i] == null)
                {
                    _task.BlockExtra.Blocks[i] = new BlkputRet();
                    _task.BlockExtra.Blocks[i].Index = i;
                    _task.BlockExtra.Blocks[i].Offset = i * BlockSize;
                    _task.BlockExtra.Blocks[i].Length = blockSize;
                }
            }

            if (_isAmazon)
            {
                _client = new GarroVik.S3.S3Client(_task, TaskUpdate);
            }
            else
            {
                _client = new GarroVik.Qiniu.QiniuClient(_task, TaskUpdate);
            }

            _client.Start();
        }

        public void Stop()
        {
            if (_client != null)
            {
                _client.Stop();
                // Clearing the field makes a second Stop do nothing, and Start always creates a
                // new client.
                _client = null;
            }
        }

        /// <summary>
        /// 分块数
        /// </summary>
        /// <param name="fsize">文件的大小</param>
        /// <returns>分块数</returns>
        private int block_count(long fsize)
        {
            // This rounds up, so an exact 8 MB file with 4 MB blocks gives 2 blocks, and an empty
            // file gives 0 blocks and no entries.
            return (int)Math.Ceiling((double)fsize / BlockSize);
        }
    }
}
