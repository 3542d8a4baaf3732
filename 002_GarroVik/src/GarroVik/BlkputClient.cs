/*
 * Splits a task's file into fixed-size blocks and starts a cloud-specific uploader on them. The
 * constructor picks the block size and the client kind from the task's CloudType. Start builds or
 * reuses the task's block table and then creates and starts an S3Client or QiniuClient on that
 * same task. BlkputExtra is the per-task record of upload settings and blocks.
 */
using System;
using GarroVik;
using SeldeVia;

namespace GarroVik
{
    public class BlkputClient
    {
        /// <summary>
        /// 分块发送的单块大小
        /// </summary>
        public long BlockSize = 1024 * 1024 * 4;
        public event TaskActionDelegate TaskUpdate;

        private TaskInfo _task;
        private IClient _client;
        private bool _needConvertPath = false;

        public BlkputClient(TaskInfo task, TaskActionDelegate taskUpdate = null)
        {
            if(taskUpdate != null)
            {
                TaskUpdate = taskUpdate;
            }
            _needConvertPath = false;
            _task = task;
            // "aws" selects the S3 client and its block size, and "qiniu" selects the Qiniu block
            // size. Any other type marks the task Failed here and leaves BlockSize at its 4 MB
            // default.
            switch(_task.CloudType)
            {
                case "aws":
                    _needConvertPath = true;
                    BlockSize = (int)AirConfig.Shares.AWSBlockSize;
                    break;
                case "qiniu":
                    BlockSize = (int)AirConfig.Shares.QiniuBlockSize;
                    break;
                default:
                    _task.Status = TaskStatusEnum.Failed;
                    break;
            }
        }

        public void Start()
        {
            var file = _task.FilePath;
            var fileSize = _task.FileSize;

            // Example: a 10 MB file with 4 MB blocks gives 3 blocks, while a 0-byte file gives 0
            // blocks and an empty table.
            int blocks = GetBlocks(_task.FileSize);

            if (_task.BlockExtra == null)
            {
                _task.BlockExtra = new BlkputExtra();
            }
            // An existing Blocks array is kept so already-described blocks survive a restart. It is
            // rebuilt when its length or first block size no longer matches the current BlockSize.
            if (_task.BlockExtra.Blocks == null || _task.BlockExtra.Blocks.Length != blocks
                || (blocks > 1 && _task.BlockExtra.Blocks[0] != null && _task.BlockExtra.Blocks[0].Length != BlockSize))
            {
                _task.BlockExtra.Blocks = new BlkputRet[blocks];
            }

            long blockSize = BlockSize;

            for (int blockIndex = 0; blockIndex < blocks; blockIndex++)
            {
                // The last block takes whatever remains, which is 10 − 2×4 = 2 MB for a 10 MB file
                // and a full 4 MB for an 8 MB file. Earlier blocks keep BlockSize.
                if (blockIndex == blocks - 1)
                {
                    blockSize = _task.FileSize - (blockIndex * BlockSize);
                }

                // Existing entries keep their stored offset and length; the array is rebuilt
                // above when BlockSize has changed since they were created.
                if (_task.BlockExtra.Blocks[blockIndex] == null)
                {
                    _task.BlockExtra.Blocks[blockIndex] = new BlkputRet();
                    _task.BlockExtra.Blocks[blockIndex].Index = blockIndex;
                    _task.BlockExtra.Blocks[blockIndex].Offset = blockIndex * BlockSize;
                    _task.BlockExtra.Blocks[blockIndex].Length = blockSize;
                }
            }            

            if(_needConvertPath)
            {
                _client = new GarroVik.S3.S3Client(_task, TaskUpdate);
            }else
            {
                _client = new GarroVik.Qiniu.QiniuClient(_task, TaskUpdate);
            }
            _client.Start();            
        }

        /// <summary>
        /// The client is nulled after stopping, so a second Stop does nothing, and Start creates a
        /// new client each time it runs.
        /// </summary>
        public void Stop()
        {
            if (_client != null)
            {
                _client.Stop();
                _client = null;
            }
        }

        int GetBlocks(long size)
        {
            // Multiplying by 1.0 makes the division floating-point so that Ceiling can count a
            // partial last block; integer division would drop it.
            return (int)Math.Ceiling(size * 1.0 / BlockSize);
        }
    }

    /// <summary>
    /// 存储上传Extra信息
    /// </summary>
    public class BlkputExtra
    {
        public System.Collections.Specialized.NameValueCollection CallbackParams;
        public string CustomMeta;
        public string MimeType;
        public int ChunkSize;
        public int TryTimes;
        /// <summary>
        /// Indexed by block number. BlkputClient.Start sizes and fills this table, and the cloud
        /// clients receive the same task and so the same table.
        /// </summary>
        public BlkputRet[] Blocks;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="tryTimes">尝试次数</param>
        public BlkputExtra(int tryTimes = 3)
        {
            this.TryTimes = tryTimes;
        }

    }
}
