/*
 * A dialog button that pairs a caption with an action. Its Title reads "Ok" when unset or empty.
 */
using System;

namespace TelvaRio.Droid.BLL
{
    public class MessageButton
    {
        private string _title;
        public Action Action { get; set; }

        public string Title
        {
            // The default is stored on the first read, so later reads return the same "Ok".
            get { if (string.IsNullOrEmpty(_title)) _title = "Ok"; return _title; }
            set { _title = value; }
        }
    }
}
