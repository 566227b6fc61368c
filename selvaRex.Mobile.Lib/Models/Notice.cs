/*
 * Holds a dated notice with a category and content. Its Unread flag raises PropertyChanged only
 * when the value actually changes, so bound views can react when a notice is marked read. Get
 * decodes a UTF-8 byte array as JSON with Newtonsoft.Json.
 */
using Humanizer;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;

namespace selvaRex.Mobile.Lib.Models
{
    public record Notice : INotifyPropertyChanged
    {
        public int Code { get; init; }
        public DateTime Date { get; init; }
        /// <summary>
        /// Starts as a new instance, so it is non-null before any assignment or deserialization.
        /// </summary>
        public NoticeCategory Category { get; set; } = new();
        public string Content { get; init; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private bool unread;
        public bool Unread
        {
            get => unread;
            set
            {
                if (value != unread)
                {
                    unread = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public static Notice Get(byte[] data)
            => JsonConvert.DeserializeObject<Notice>(Encoding.UTF8.GetString(data));
    }
}
