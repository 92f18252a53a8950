/*
 * Saves and loads a list of objects as XML in a storage container, using static state shared
 * across an asynchronous sequence. That sequence first shows a device selector and then opens a
 * container. OpenContainer must run first, and its callbacks set ContainerStatus to Complete only
 * once the container is open. Until then SaveFile does nothing and ReadFile returns an empty list.
 * The public status fields let callers poll progress, and failures fall back to Reset or
 * ResetSaveState.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;

namespace Beware_of_the_Penguins
{
	public static class StorageObject
	{
		private static IAsyncResult _asyncResult;
		private static StorageDevice _storageDevice;
		private static StorageContainer _storageContainer;
		private static string _containerName;
		private static string _fileName;

		public static StorageActionStatus ContainerStatus = StorageActionStatus.Ready;
		public static StorageActionStatus ReadStatus = StorageActionStatus.Ready;
		public static StorageActionStatus SaveStatus = StorageActionStatus.Ready;

		public static string ContainerName
		{
			get
			{
				// The name is computed lazily. It uses the assembly title attribute when one
				// exists and otherwise falls back to the assembly's full name.
				if ( string.IsNullOrEmpty( _containerName ) )
				{
					var assembly = Assembly.GetExecutingAssembly();
					_containerName = assembly.FullName;

					var assemblies = assembly.GetCustomAttributes( typeof( AssemblyTitleAttribute ), false );
					if ( assemblies.Length > 0 )
					{
						var titleAttribute = (AssemblyTitleAttribute)assemblies[ 0 ];
						_containerName = titleAttribute.Title;
					}
				}
				return _containerName;
			}
			set { _containerName = value; }
		}

		public static string FileName
		{
			// An unset or empty name falls back to "dataObject".
			get { return ( string.IsNullOrEmpty( _fileName ) ) ? "dataObject" : _fileName; }
			set { _fileName = value; }
		}

		/// <summary>
		/// Disposes the container and clears every field, names included. The next ContainerName
		/// read therefore recomputes the name from the assembly.
		/// </summary>
		private static void Reset()
		{
			if ( _storageContainer != null )
				_storageContainer.Dispose();

			_storageContainer = null;
			_storageDevice = null;
			_asyncResult = null;

			_containerName = string.Empty;
			_fileName = string.Empty;

			ContainerStatus = StorageActionStatus.Ready;
			ReadStatus = StorageActionStatus.Ready;
			SaveStatus = StorageActionStatus.Ready;
		}

		/// <summary>
		/// Keeps an open container and clears only the read and save statuses. Otherwise it tears
		/// everything down.
		/// </summary>
		public static void ResetSaveState()
		{
			if ( ContainerStatus == StorageActionStatus.Complete )
			{
				ReadStatus = StorageActionStatus.Ready;
				SaveStatus = StorageActionStatus.Ready;
			}
			else
			{
				Reset();
			}
		}

		public static void SaveFile<T>( List<T> storageData )
		{
			if ( _storageContainer == null ) return;
			if ( ContainerStatus != StorageActionStatus.Complete ) return;

			SaveStatus = StorageActionStatus.InProgress;

			try
			{
				// The existing file is deleted before CreateFile, so the serialized list replaces
				// the old contents.
				var fileExists = _storageContainer.FileExists( FileName );

				if ( fileExists )
					_storageContainer.DeleteFile( FileName );

				using ( var stream = _storageContainer.CreateFile( FileName ) )
				{
					var serializer = new XmlSerializer( typeof( List<T> ) );
					serializer.Serialize( stream, storageData );
				}

				SaveStatus = StorageActionStatus.Complete;
			}
			catch ( Exception )
			{
				// On failure, SaveStatus returns to Ready rather than reaching Complete.
				ResetSaveState();
			}
		}

		public static List<T> ReadFile<T>()
		{
			// This list is returned as is when the container is not ready, the file is missing or
			// deserialization fails, so callers never get null.
			var storageData = new List<T>();
			if ( _storageContainer == null ) return storageData;
			if ( ContainerStatus != StorageActionStatus.Complete ) return storageData;

			ReadStatus = StorageActionStatus.InProgress;

			try
			{
				var fileExists = _storageContainer.FileExists( FileName );
				if ( fileExists )
				{
					using ( var stream = _storageContainer.OpenFile( FileName, FileMode.Open ) )
					{
						var serializer = new XmlSerializer( typeof( List<T> ) );
						// The "as" cast yields null for an unexpected type, which leaves the list
						// empty.
						var data = serializer.Deserialize( stream ) as List<T>;
						if ( data != null )
							storageData.AddRange( data );
					}
				}

				ReadStatus = StorageActionStatus.Complete;
			}
			catch
			{
				ResetSaveState();
			}

			return storageData;
		}

		public static void OpenContainer()
		{
			try
			{
				ContainerStatus = StorageActionStatus.InProgress;
				// EndShowSelector receives the result. ContainerStatus stays InProgress until the
				// container opens, the user cancels or a failure resets it.
				_asyncResult = StorageDevice.BeginShowSelector( EndShowSelector, null );
			}
			catch
			{
				Reset();
			}
		}

		private static void EndShowSelector( IAsyncResult ar )
		{
			try
			{
				_storageDevice = StorageDevice.EndShowSelector( ar );

				// A null device means no device was chosen, so the status becomes Canceled and no
				// container is opened.
				if ( _storageDevice == null )
				{
					ContainerStatus = StorageActionStatus.Canceled;
				}
				else
				{
					_asyncResult = _storageDevice.BeginOpenContainer( ContainerName, EndOpenContainer, null );
				}
			}
			catch
			{
				Reset();
			}
		}

		private static void EndOpenContainer( IAsyncResult ar )
		{
			try
			{
				// This is the only place the container is assigned, which is what enables SaveFile
				// and ReadFile.
				_storageContainer = _storageDevice.EndOpenContainer( ar );
				ContainerStatus = StorageActionStatus.Complete;
			}
			catch ( Exception )
			{
				Reset();
			}
		}
	}
}
