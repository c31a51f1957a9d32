/*
 * User account record that is posted to the login endpoint and kept as the logged-in user; Status
 * holds a UserStatusEnum value as an int.
 */
using System;

namespace ModernMemeMaker.Classes
{
    public class Person
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public DateTime DateCreated { get; set; }
        public int Status { get; set; }
        public string IpAddress { get; set; }

        public Person(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public Person(int id, string username, string password, DateTime dateCreated, int status, string ipAddress)
        {
            Id = id;
            Username = username;
            Password = password;
            DateCreated = dateCreated;
            Status = status;
            IpAddress = ipAddress;
        }

        public Person() { }

        /// <summary>
        /// True only when the stored int equals the Banned member of UserStatusEnum cast to int.
        /// </summary>
        public bool IsBanned() { return Status == (int)UserStatusEnum.Banned; }
    }
}
