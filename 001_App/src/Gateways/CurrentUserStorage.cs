/*
 * Stores the current user's id in PlayerPrefs under one key. On read it rebuilds a User that
 * carries only that id, or returns null when the key was never set.
 */
using Domain.Contracts;
using Domain.Entities;
using UnityEngine;

namespace App.Gateways
{
    public class CurrentUserStorage : ICurrentUserStorage
    {
        public User Get()
        {
            if (!PlayerPrefs.HasKey("user_id"))
                return null;

            return new User
            {
                Id = PlayerPrefs.GetInt("user_id")
            };
        }

        public void Set(User user)
        {
            PlayerPrefs.SetInt("user_id", user.Id);
        }
    }
}
