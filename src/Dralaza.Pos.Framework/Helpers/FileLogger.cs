/*
 * Writes a record of one API call (request and response times, URL, method and both bodies) to a
 * timestamped .log file under the user's application-data "logs" folder. Log first builds the path
 * and makes sure the folder and file exist, then formats the message and appends it with a blank
 * line after it. Any exception is caught and written to the console, not thrown. The file also
 * holds a plain container for a status code, a response and an error.
 */
using System;
using System.IO;

namespace Dralaza.Pos.Framework.Helpers
{
    public class APIResponseModel
    {
        public int StatusCode { get; set; }
        public object? Response { get; set; }
        public object? Error { get; set; }
    }
    public class FileLogger
    {
        private string _logFilePath;

        /// <summary>
        /// Returns a new instance on every call, so callers share no state.
        /// </summary>
        public static FileLogger Instance()
        {
            return new FileLogger();
        }

        private void CreateLogFile()
        {
            // The name is stamped to the millisecond on each call, so Log calls made in different
            // milliseconds write to different files.
            var fileName = DateTime.Now.ToString("yyyyMMdd_HHmmssfff");
            var baseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            _logFilePath = Path.Combine(baseDirectory, "logs", $"{fileName}.log");

            var directoryPath = Path.GetDirectoryName(_logFilePath);
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            if (!File.Exists(_logFilePath))
            {
                // Dispose closes the handle that File.Create returns, so the AppendAllText that
                // follows can open the file.
                File.Create(_logFilePath).Dispose();
            }
        }

        public void Log(string apiUrl, string method, string requestBody, string responseBody, DateTime requestTime, DateTime responseTime)
        {
            try
            {
                CreateLogFile();
                var logMessage = CreateLogMessage(apiUrl, method, requestBody, responseBody, requestTime, responseTime);
                File.AppendAllText(_logFilePath, logMessage + Environment.NewLine + Environment.NewLine);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to write to log file: " + ex.Message);
            }
        }

        private string CreateLogMessage(string apiUrl, string method, string requestBody, string responseBody, DateTime requestTime, DateTime responseTime)
        {
            var logMessage = $"Request Time: {requestTime:yyyy-MM-dd HH:mm:ss}\n" +
                        $"Response Time: {responseTime:yyyy-MM-dd HH:mm:ss}\n" +
                        $"API URL: {apiUrl}\n" +
                        $"Method: {method}\n" +
                        $"Request Body: {requestBody}\n" +
                        $"Response Body: {responseBody}\n";
            return logMessage;
        }
    }
}
