using System;
using System.Collections.Generic;
using System.Globalization;

namespace Pritatro.DraleBex.Conversions
{
    /// <summary>
    /// This class allows variables to be stored in a thread safe collection so they can be
    /// safely put and retrieved across multiple functions. You must also make sure that you
    /// deposit data every time you withdrawl it.
    /// </summary>
    public class SynchronizedKeyValueCollection
    {
        #region Private Objects

        private Dictionary<string, object> DataBank = new Dictionary<string, object>();
        public object SyncRoot { get; private set; }

        #endregion Private Objects

        #region Constructor/Destructor

        public SynchronizedKeyValueCollection()
        {
            SyncRoot = new object();
        }

        #endregion Constructor/Destructor

        #region Public Methods

        /// <summary>
        /// A thread safe method to return all the values in the key/value pair list.
        /// </summary>
        public Dictionary<string, object>.ValueCollection Values
        {
            get
            {
                lock (SyncRoot)
                {
                    return DataBank != null ? new Dictionary<string, object>(DataBank).Values : null;
                }
            }
        }


        /// <summary>
        /// Adds the object in a thread safe manner.
        /// </summary>
        /// <param name="key">The name of the object you wish to add.</param>
        /// <param name="objectToAdd">The data you wish to store under that key.</param>
        public void Add(string key, object objectToAdd)
        {
            lock (SyncRoot)
            {
                DataBank.Add(key, objectToAdd);
            }
        }

        /// <summary>
        /// Deposits an object into the thread safe container.
        /// </summary>
        /// <param name="key">The name of the object you wish to deposit.</param>
        /// <param name="objectToDeposit">The data you wish to store under that key.</param>
        /// <returns>Returns true on success, otherwise returns false.</returns>
        public bool Deposit(string key, object objectToDeposit)
        {
            bool success = false;

            lock (SyncRoot)
            {
                success = DataBank.Remove(key);

                DataBank.Add(key, objectToDeposit);
            }

            return success;
        }

        /// <summary>
        /// Withdrawls an object from the thread safe container based off of the
        /// key name provided.
        /// </summary>
        /// <param name="key">The name of the key.</param>
        /// <param name="retrievedObject">The object entered from as the type from the 
        /// generic type I.E. if the type initialized out (name think later != <bool> then
        /// it will convert the object to bool as well as set it.)</param>
        /// <returns>Returns true on success, otherwise returns false.</returns>
        public bool Withdrawl<T>(string key, out T retrievedObject)
        {
            bool success = false;

            retrievedObject = default(T);

            lock (SyncRoot)
            {
                object locatedObject = null;

                // If they key exists, then process the deposite.
                success = DataBank.TryGetValue(key, out locatedObject);

                if (success)
                {
                    // Convertible value types, and stored IConvertible values not already of type T,
                    // are converted; everything else takes the direct cast. A failed conversion or
                    // cast throws while the entry is still present.
                    if (retrievedObject is IConvertible || (locatedObject is IConvertible && !(locatedObject is T)))
                    {
                        retrievedObject = (T)Convert.ChangeType(locatedObject, typeof(T), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        retrievedObject = (T)locatedObject;
                    }

                    // Update the data clean up variables.
                    DataBank.Remove(key);
                }
            }

            return success;
        }

        /// <summary>
        /// Allows you to get a key value from the SynchronizeKeyValueCollection without removing
        /// it from existance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">The key that you want to retrieve.</param>
        /// <param name="retrievedObject">The object containing the value.</param>
        /// <returns>Returns true on success, otherwise returns false.</returns>
        public bool TryGetValue<T>(string key, out T retrievedObject)
        {
            bool success = false;

            retrievedObject = default(T);

            lock (SyncRoot)
            {
                object locatedObject = null;

                // If they key exists, then process the deposite.
                success = DataBank.TryGetValue(key, out locatedObject);

                if (success)
                {
                    if (retrievedObject is IConvertible || (locatedObject is IConvertible && !(locatedObject is T)))
                    {
                        retrievedObject = (T)Convert.ChangeType(locatedObject, typeof(T), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        retrievedObject = (T)locatedObject;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Returns true or false based upon a check to see if the key exists in the container.
        /// </summary>
        /// <param name="key">The key name.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public bool ContainsKey(string key)
        {
            bool success = false;

            lock (SyncRoot)
            {
                success = DataBank.ContainsKey(key);
            }

            return success;
        }

        /// <summary>
        /// Removes the specified key/object from the Dictionary list.
        /// </summary>
        /// <param name="key">The key/object to be deleted from the list.</param>
        /// <returns>True on success, otherwise false.</returns>
        public bool Remove(string key)
        {
            bool success = false;

            lock (SyncRoot)
            {
                success = DataBank.Remove(key);
            }

            return success;
        }

        /// <summary>
        /// Clears the contents of the Dictionary.
        /// </summary>
        public void Clear()
        {
            lock (SyncRoot)
            {
                DataBank.Clear();
            }
        }

        /// <summary>
        /// Returns the count of the contents stored in the container.
        /// </summary>
        public int Count
        {
            get
            {
                lock (SyncRoot)
                {
                    return DataBank.Count;
                }
            }
        }

        #endregion Public Methods
    }
}
