using System;
using System.Collections;
using CALTETIX.FWU.Common;

namespace CALTETIX.FWU.Service
{
	/// <summary>
	/// Handles the server available in the System.
	/// </summary>
	public class ServerCollection
	{

		/// <summary>
		/// Constructor. Initialize the containers.
		/// </summary>
		public ServerCollection()
		{
			serverCollection = Hashtable.Synchronized(new Hashtable());
		}

		/// <summary>
		/// Closes all ports (reusable).
		/// </summary>
		public void PauseAll()
		{
			// Connections are only closed and stay in the table, so a later Send to the same
			// endpoint reopens them.
			foreach(Server server in serverCollection.Values)
			{
				server.CloseConnection();
			}
		}
	
		/// <summary>
		/// Add a new server to the hash table. The endpoint of the server
		/// must be unique.
		/// </summary>
		public bool Add(Server item)
		{
			// Check-then-add is not atomic; callers serialize it with lock(serverCollection),
			// otherwise Hashtable.Add would throw on a duplicate key.
			if (Find(item.ToString()) == null)
			{
				serverCollection.Add(item.ToString(), item);
                return true;
			}

            return false;
		}

		/// <summary>
		/// Searches for a server with the given endpoint.
		/// </summary>
		/// <param name="key">Endpoint of the server</param>
		/// <returns>Server object or null of non existing</returns>
		public Server Find(string key)
		{
			return serverCollection[key] as Server;
		}

		/// <summary>
		/// Removes a server from storage.
		/// </summary>
		public void Remove(string key)
		{
			serverCollection.Remove(key);
		}

		/// <summary>
		/// Remove all connections
		/// </summary>
		public void RemoveAll()
		{
			foreach (Server server in serverCollection.Values)
			{
				server.CloseConnection();
			}
			// The pause gives pending receive and send callbacks time to run against closed
			// sockets before the references are dropped.
			System.Threading.Thread.Sleep(1000);
			serverCollection.Clear();
			GC.Collect();
		}
		
		/// <summary>
		/// Return number of total connections allocated.
		/// </summary>
		/// <returns>Number of Server instances currently stored</returns>
		public int CountAll()
		{
			return	serverCollection.Count;
		}
		#region Private member variables
		private	Hashtable serverCollection;
		#endregion

	}
}
