/*
 * Downloads analysis data files from the web API into the configured download folder, continuing
 * from whatever part already exists on disk. It also fetches real-time data in position-based
 * chunks. AddToDownList runs on the caller's thread and reports progress as a double percentage.
 * AddToDownListAsyn queues AddDown on the thread pool; AddDown tracks the id in the shared static
 * AnalyseDataDownList and reports whole-percent progress per grid row. Both download paths check
 * target paths with EnsureInDownloadDir, copy the response in 1 KB blocks, and close both streams
 * and drop the id from the list whether they succeed or fail. UploadReportFile passes a file
 * stream to a pool thread that posts it.
 */
using DRATEREX.Model;
using Dos.Common;
using EltaZa.Libs;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Threading;

namespace EltaZa.Helper
{
    public class AnalyseDataHelper
    {
        #region Fields/Params
        /// <summary>
        /// Shared by every instance; each add and remove in this class takes a lock on the list
        /// itself.
        /// </summary>
        public static List<string> AnalyseDataDownList = new List<string>();
        #endregion

        #region AddToDownList
        /// <summary>
        /// 下载云端报告
        /// </summary>
        /// <param name="analyseId">分析主键</param>
        /// <param name="errorDelegate">失败委托</param>
        /// <param name="downloadPercentage">下载进度委托</param>
        public void AddToDownList(string analyseId, Action<string> errorDelegate, Action<double> downloadPercentage)
        {
            // Declared before the try so the catch block can close whichever streams were opened
            // before a failure.
            FileStream fs = null;
            long currentLength = 0;
            Stream resStream = null;
            try
            {
                AnalyseData entity = WebApi.GetAnalyseDataInfo(analyseId);
                // A missing record or FileSize throws here and is reported through errorDelegate.
                long FileLength = entity.FileSize.Value;
                //生成数据文件完整路径
                string savePath = SysConfigHelper.DownFileDir;

                string FullPath = System.IO.Path.Combine(savePath, entity.filePath + entity.fileName);
                // Throws IOException when filePath or fileName would place the file outside the
                // download folder, for example through "..\". The catch block reports this through
                // errorDelegate.
                EnsureInDownloadDir(savePath, FullPath);
                if (File.Exists(FullPath))
                {
                    // An existing file is continued: its length becomes the offset sent to the
                    // server, and writes go on at its end.
                    fs = File.OpenWrite(FullPath);
                    currentLength = fs.Length;
                    fs.Seek(currentLength, SeekOrigin.Current); //移动文件流中的当前指针
                }
                else
                {
                    //文件夹
                    string analyseDataDirPath = System.IO.Path.Combine(savePath, entity.filePath);
                    // The folder is checked as well, because it may be created before any file
                    // exists.
                    EnsureInDownloadDir(savePath, analyseDataDirPath);
                    if (!Directory.Exists(analyseDataDirPath))
                    {
                        Directory.CreateDirectory(analyseDataDirPath);
                    }
                    // FileMode.Create starts a new file, so the offset sent is 0.
                    fs = new FileStream(analyseDataDirPath + entity.fileName, FileMode.Create);
                    currentLength = 0;
                }

                HttpParam parm = new HttpParam();
                parm.Method = "POST";
                parm.TimeOut = 5;
                parm.ParamType = EnumTypeHelper.HttpParamType.FormData;
                //currentLength：文件长度，如果0表示 是 新创建，否则表示 是 续传
                parm.PostParam = "userId=" + INIHelper.UserID + "&analyseId=" + entity.AnalyseId + "&currentLength=" + currentLength + "";
                parm.Url = ConfigurationManager.AppSettings["WebApi"] + "equipment/DownAnalyseData";
                // A null stream is not treated as an exception; it is reported through
                // errorDelegate below.
                resStream = HttpHelper.RequestStream(parm);
                if (resStream != null)
                {
                    byte[] buffer = new byte[1024];
                    int dataLength = 0;
                    // Reading once before the loop and again at its end stops the loop as soon as
                    // Read returns 0 at the end of the stream.
                    dataLength = resStream.Read(buffer, 0, 1024);
                    while (dataLength > 0)
                    {
                        fs.Write(buffer, 0, dataLength);
                        // The count is increased by the block just written, so the total matches
                        // the file once the final read returns 0.
                        currentLength += dataLength;
                        dataLength = resStream.Read(buffer, 0, 1024);
                        // With a FileSize of 0, this integer division throws
                        // DivideByZeroException, which the catch block reports.
                        long long_Percentage = (currentLength * 100) / FileLength;
                        // Percent of FileSize reached so far: 1024 of 2048 bytes gives 50.0. Bytes
                        // already on disk are counted, so a continued download starts above 0.
                        double downloadPercent = currentLength * 1.0 / FileLength * 100;
                        downloadPercentage.Invoke(downloadPercent);
                    }
                }
                else
                {
                    errorDelegate.Invoke("未能读取到云端文件!");
                }

                // The success path repeats the cleanup done in the catch block, because there is
                // no finally block.
                if (resStream != null)
                {
                    resStream.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
                // This method never adds the id to AnalyseDataDownList itself; it only removes it.
                RemoveFromDownList(analyseId);
            }
            catch (Exception e)
            {
                if (resStream != null)
                {
                    resStream.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
                RemoveFromDownList(analyseId);
                // Cleanup runs before the error callback, so the callback sees the id already
                // removed.
                errorDelegate.Invoke(e.Message);
            }
        }

        /// <summary>
        /// 异步方式 下载云端报告
        /// </summary>
        /// <param name="analyseId">分析主键</param>
        /// <param name="rowIndex">DataGrid行号</param>
        /// <param name="progressDelegate">进度委托</param>
        /// <param name="errorDelegate">失败委托</param>
        public void AddToDownListAsyn(string analyseId, int rowIndex, Action<int, int> progressDelegate, Action<string> errorDelegate)
        {
            List<object> parms = new List<object>();
            parms.Add(analyseId);
            parms.Add(progressDelegate);
            parms.Add(rowIndex);
            parms.Add(errorDelegate);
            WaitCallback wait_callback = new WaitCallback(AddDown);
            // Returns at once. Progress and error callbacks run later on a pool thread, not the UI
            // thread.
            ThreadPool.QueueUserWorkItem(wait_callback, parms);   //将委托加入到线程池队列,线程自动调用AddDown
        }

        /// <summary>
        /// 异步方式 下载云端报告
        /// </summary>
        /// <param name="parms">parms[0]：分析主键、parms[1]：进度条进度更新委托、parms[2]：rowIndex、parms[3]：失败委托</param>
        private void AddDown(object parms)
        {
            // These casts run before the try block and depend on the exact order AddToDownListAsyn
            // uses: id, progress callback, row index, error callback.
            List<object> parmsAdd = (List<object>)parms;
            string analyseId = (string)parmsAdd[0];
            Action<int, int> progressDelegate = (Action<int, int>)parmsAdd[1];
            int rowIndex = (int)parmsAdd[2];
            Action<string> errorDelegate = (Action<string>)parmsAdd[3];

            lock (AnalyseDataDownList)
            {
                // The Contains check keeps one entry per id, so the single Remove in
                // RemoveFromDownList clears it.
                if (!AnalyseDataDownList.Contains(analyseId))
                {
                    AnalyseDataDownList.Add(analyseId);
                }
            }

            FileStream fs = null;

            long currentLength = 0;         //当前已下载的文件长度
            Stream resStream = null;
            try
            {
                // Single quotes in the id are doubled before it goes into the quoted filter, so a
                // quote cannot end the string literal.
                AnalyseData model = WebApi.GetModel<AnalyseData>(" analyseId='" + (analyseId ?? "").Replace("'", "''") + "'");
                long fileLength = model.FileSize.Value;        //文件长度
                //生成数据文件完整路径
                string savePath = SysConfigHelper.DownFileDir;

                string fullPath = System.IO.Path.Combine(savePath, model.filePath + model.fileName);
                EnsureInDownloadDir(savePath, fullPath);
                if (File.Exists(fullPath))
                {
                    fs = File.OpenWrite(fullPath);
                    currentLength = fs.Length;
                    fs.Seek(currentLength, SeekOrigin.Current); //移动文件流中的当前指针
                }
                else
                {
                    //文件夹
                    string analyseDataDirPath = System.IO.Path.Combine(savePath, model.filePath);
                    EnsureInDownloadDir(savePath, analyseDataDirPath);
                    if (!Directory.Exists(analyseDataDirPath))
                    {
                        Directory.CreateDirectory(analyseDataDirPath);
                    }
                    fs = new FileStream(analyseDataDirPath + model.fileName, FileMode.Create);
                    currentLength = 0;
                }

                HttpParam parm = new HttpParam();
                parm.Method = "POST";
                parm.TimeOut = 5;
                parm.ParamType = EnumTypeHelper.HttpParamType.FormData;
                //currentLength：文件长度，如果0表示 是 新创建，否则表示 是 续传
                parm.PostParam = "userId=" + INIHelper.UserID + "&analyseId=" + model.AnalyseId + "&currentLength=" + currentLength + "";
                parm.Url = ConfigurationManager.AppSettings["WebApi"] + "equipment/DownAnalyseData";
                resStream = HttpHelper.RequestStream(parm);    //发送请求并获取相应回应数据流
                if (resStream != null)
                {
                    byte[] buffer = new byte[1024];
                    int dataLength = 0;
                    dataLength = resStream.Read(buffer, 0, 1024);
                    while (dataLength > 0)
                    {
                        fs.Write(buffer, 0, dataLength);
                        currentLength += dataLength;
                        dataLength = resStream.Read(buffer, 0, 1024);
                        // The row's progress is reported in whole percent of the full file size.
                        long int_Percentage = (currentLength * 100) / fileLength;
                        // The percentage is cast to int for the callback: 1536 of 2048 bytes gives
                        // 75. It is computed after the next read, but only from bytes already
                        // written.
                        progressDelegate.Invoke(rowIndex, (int)int_Percentage);
                    }
                }
                else
                {
                    errorDelegate.Invoke("未能读取到云端文件!");
                }

                if (resStream != null)
                {
                    resStream.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
                RemoveFromDownList(analyseId);
            }
            catch (Exception e)
            {
                if (resStream != null)
                {
                    resStream.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
                RemoveFromDownList(analyseId);
                errorDelegate.Invoke(e.Message);
            }
        }

        /// <summary>
        /// 下载实时数据
        /// </summary>
        /// <param name="analyseId">分析报告ID，通过analysisId获得实时换气数据</param>
        /// <param name="errorDelegate">失败委托</param>
        /// <returns></returns>
        public byte[] GetRealTimeData(string analyseId, Action<string> errorDelegate, ref long filePosition)
        {
            // Returns one chunk of bytes and moves filePosition to the position the server
            // reports. It returns an empty array when no response arrives and null after an error;
            // in both cases the position is left unchanged.
            Stream resStream = null;
            byte[] buffer = null;   //缓存区

            try
            {
                HttpParam parm = new HttpParam();
                parm.Method = "POST";
                parm.TimeOut = 20;
                parm.ParamType = EnumTypeHelper.HttpParamType.FormData;
                parm.PostParam = "userId=" + INIHelper.UserID + "&analyseId=" + analyseId + "&filePosition=" + filePosition.ToString() + "";
                parm.Url = ConfigurationManager.AppSettings["WebApi"] + "equipment/DownRealTimeData";
                HttpWebResponse response = HttpHelper.GetHttpWebResponse(parm);
                // No response means no data: an empty array is returned, no error is reported and
                // filePosition stays as it was.
                if (response == null) return new byte[0];
                resStream = response.GetResponseStream();  //发送请求并获取相应回应数据流

                // The server's FilePosition header replaces the caller's position, to be sent on
                // the next call, once the bytes are read. A missing or non-numeric header throws
                // into the catch block.
                long nextPosition = long.Parse(response.Headers["FilePosition"]);
                //接收文件为空时返回0
                int dataLength = int.Parse(response.Headers["Content-Length"]);

                // The buffer is sized from Content-Length. A body too large for int, or a missing
                // header, throws into the catch block, which reports it, keeps the position and
                // returns null.
                buffer = new byte[dataLength];
                if (resStream != null)
                {
                    int offset = 0;
                    // Read may return fewer bytes than asked, so the loop keeps filling the buffer
                    // until it is full or the stream ends. An early end leaves the remaining bytes
                    // as zeros.
                    while (offset < buffer.Length)
                    {
                        int read = resStream.Read(buffer, offset, buffer.Length - offset);
                        if (read <= 0) break;
                        offset += read;
                    }
                }
                else
                {
                    // Even without a stream, filePosition is still moved to the header value
                    // below, and a zero-filled buffer of Content-Length bytes is returned.
                    errorDelegate.Invoke("未能读取到云端文件!");
                }
                if (resStream != null)
                {
                    resStream.Close();
                }
                // Updated only after reading succeeds, so after a failure the next call asks again
                // from the same position.
                filePosition = nextPosition;
            }
            catch (Exception e)
            {
                if (resStream != null)
                {
                    resStream.Close();
                }
                // Null, unlike the empty array returned when there is no response, marks an error.
                buffer = null;
                errorDelegate.Invoke(e.Message);
            }
            return buffer;
        }
        #endregion

        /// <summary>
        /// 确认路径位于下载目录之内
        /// </summary>
        private static void EnsureInDownloadDir(string baseDir, string path)
        {
            // Both paths are made absolute, stripped of trailing separators and given exactly one.
            // The base folder itself passes, while a sibling such as C:\down2 does not match a
            // root of C:\down\. An empty argument resolves to the current directory.
            char[] seps = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir).TrimEnd(seps) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd(seps) + Path.DirectorySeparatorChar;
            // The comparison ignores case, so C:\Down\a passes for a root of c:\down\.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("文件路径不在下载目录内!");
            }
        }

        #region RemoveFromDownList
        /// <summary>
        /// Removing an id that is not in the list does nothing.
        /// </summary>
        public void RemoveFromDownList(string analyseId)
        {
            lock (AnalyseDataDownList)
            {
                AnalyseDataDownList.Remove(analyseId);
            }
        }
        #endregion

        #region UploadFile
        /// <summary>
        /// 上传报告
        /// </summary>
        /// <param name="AnalyseId"></param>
        /// <param name="userId"></param>
        /// <param name="fs"></param>
        public void UploadReportFile(string AnalyseId, string userId, FileStream fs = null, Action<string, int> progressDelegate = null)
        {
            // Without a stream there is no report to send.
            if (fs == null) return;
            string WebApi = ConfigurationManager.AppSettings["WebApi"];
            string url = WebApi + "wpf/uploadReportFile";
            //将参数放入集合以利于线程池调用的方法
            List<object> parms = new List<object>();
            parms.Add(AnalyseId);
            parms.Add(fs);
            parms.Add(url);
            parms.Add(userId);
            parms.Add(progressDelegate);
            // These calls change the limits of the whole process-wide thread pool, and they run on
            // every upload.
            ThreadPool.SetMinThreads(1, 1);
            ThreadPool.SetMaxThreads(10, 10);
            WaitCallback wait_callback = new WaitCallback(PostFile);
            // The pool thread reads fs later, so the caller must not close it while the upload is
            // pending.
            ThreadPool.QueueUserWorkItem(wait_callback, parms);//将委托加入到线程池队列,线程自动调用PostFile
        }

        ///上传附件文件使用表单的方式进行POST上传
        private void PostFile(object parms)
        {
            List<object> paramsList = (List<object>)parms;
            // Items are read in the order UploadReportFile added them: id, stream, url, user id,
            // callback.
            string analyseId = paramsList[0].ToString();
            FileStream fs = (FileStream)paramsList[1];
            string url = paramsList[2].ToString();
            string userId = paramsList[3].ToString();
            Action<string, int> progressDelegate = (Action<string, int>)paramsList[4];
            if (progressDelegate == null)
            {
                HttpHelper.PostFile(fs, fs.Name, url, userId, null);
            }
            else
            {
                HttpHelper.PostFile(fs, fs.Name, url, userId, progressDelegate);
            }
        }
        #endregion
    }
}
