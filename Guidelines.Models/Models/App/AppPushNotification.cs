/*
 * A push notification row keyed by the server's Id; saving replaces the whole stored list.
 */
using System;
using SQLite;

namespace Guidelines.Models.Models.App
{
    public class AppPushNotification
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
        public DateTime SendDate { get; set; }
    }
}
