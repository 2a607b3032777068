/*
 * Carries the outcome of a database operation: a success flag, a message that the helper methods
 * build up across calls, a second message, and an untyped Data payload. The two subclasses add a
 * DataSet or a ModelObjectBase for callers that want a typed result. OK and setMessage append text
 * followed by a semicolon. SetErrorInfo joins distinct messages with commas and clears the text
 * when the success state changes.
 */
using System;
using System.Data;
using HcUtility.Core;

namespace HcUtility.Comm
{
    /// <summary>
    /// 操作结果，包括执行的结果，和返回的数据集
    /// </summary>
    public class DBResult
    {
        private bool success;

        public bool Success
        {
            get { return success; }
            set { success = value; }
        }

        private string message = string.Empty;

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        private string message2 = string.Empty;

        public string Message2
        {
            get { return message2; }
            set { message2 = value; }
        }

        public object Data { get; set; }

        public DBResult()
        {
            this.success = false;
            this.message = "";
            this.Data = null;
        }

        public DBResult(bool _success, string _message, object _data)
        {
            this.success = _success;
            this.message = _message;
            this.Data = _data;
        }
        /// <summary>
        /// Data is not set here, so it keeps its default of null.
        /// </summary>
        public DBResult(bool _success, string _message)
        {
            this.success = _success;
            this.message = _message;
        }
        public void setMessage(bool _success, string _message)
        {
            this.success = _success;
            // Appends rather than replaces, so calls with "a" and then "b" on a new result leave
            // "a;b;", and an empty argument still adds a lone semicolon.
            this.message = this.message + _message + ";";
        }

        /// <summary>
        /// 表示处理成功
        /// </summary>
        public void OK()
        {
            this.OK("");
        }

        /// <summary>
        /// 表示处理成功
        /// </summary>
        /// <param name="_message"></param>
        public void OK(string _message)
        {
            this.success = true;
            this.message = this.message + _message + ";";
        }

        public void SetErrorInfo(string message, bool success = false, object data = null)
        {
            // Switching between success and failure discards the earlier text, so messages from
            // the two states never end up in one string.
            if (this.Success != success)
            {
                this.Message = "";
            }
            this.Success = success;
            // A message already contained in the text, even as a substring, is skipped, and Data
            // is then left unchanged; an empty message is found at index 0, so it never appends or
            // sets Data.
            if (this.Message.IndexOf(message) < 0)
            {
                if (!string.IsNullOrWhiteSpace(this.Message) && !string.IsNullOrWhiteSpace(message))
                {
                    // The comma is added only when both parts have text, so "x" followed by "y"
                    // becomes "x,y".
                    this.Message += ",";
                }
                this.Message += message;
                this.Data = data;
            }
        }

    }

    /// <summary>
    /// 返回数据集的操作结果
    /// </summary>
    public class DBDataSetResult : DBResult
    {
        public DataSet DataSet { get; set; }

    }

    /// <summary>
    /// 返回ModelObject的操作结果，其实也可以返回一个数据集，但是相比有的时候用这个比较方便。
    /// 这个使用起来还要转型，相当不方便
    /// </summary>
    public class DBModelObjectResult : DBResult
    {
        public ModelObjectBase ModelObject { get; set; }
    }
}
