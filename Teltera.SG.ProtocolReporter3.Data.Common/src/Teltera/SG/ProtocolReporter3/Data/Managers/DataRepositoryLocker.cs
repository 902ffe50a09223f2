/*
 * Manages a JSON lock file that marks a database as in use. Lock serializes a new LockIndicator to
 * the configured path and Unlock deletes it, while the static GetLock reads a lock at any path and
 * ForceUnlock deletes one. Most file-system errors are logged and swallowed, so the methods return
 * null or false, except that Lock rethrows IO and access errors. Lock never checks for an existing
 * lock before writing.
 */
using System;
using System.IO;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Newtonsoft.Json;
using Teltera.SG.ProtocolReporter3.Data.Storage;

namespace Teltera.SG.ProtocolReporter3.Data.Managers
{
    public class DataRepositoryLocker
    {
        private string _lockFilename;

        public DataRepositoryLocker(string lockFilename)
        {
            _lockFilename = lockFilename;
        }

        /// <summary>
        /// This is marked as nullable because if the file exists, we might still be unable to deserialize it.
        /// </summary>
        /// <param name="lockFilename"></param>
        /// <returns></returns>
        public static LockIndicator? GetLock(string lockFilename)
        {
            try
            {
                // Relative names resolve against the current directory, and the existence check
                // and log messages use the full path.
                lockFilename = Path.GetFullPath(lockFilename);
                if (File.Exists(lockFilename))
                {
                    LockIndicator? lockobject = null;

                    try
                    {
                        lockobject = JsonConvert.DeserializeObject<LockIndicator>(File.ReadAllText(lockFilename));
                    }
                    catch (JsonException e)
                    {
                        LoggingWrapper.Error(string.Format("Could not deserialize lock {0}", lockFilename), e);
                    }

                    //If there was an error deserializing, fake the lock indication
                    if (!lockobject.HasValue)
                    {
                        // The file's last write time becomes the lock date and User is null, so
                        // callers still see the database as locked, with an approximate time and
                        // no user.
                        lockobject = new LockIndicator {User = null, LockDate = File.GetLastWriteTime(lockFilename)};
                    }

                    return lockobject;
                } 
            }
            catch (IOException e)
            {
                LoggingWrapper.Error(string.Format("Could not deserialize lock {0}", lockFilename), e);
            }
            catch (ArgumentException e)
            {
                LoggingWrapper.Error(string.Format("Could not deserialize lock {0}", lockFilename), e); 
            }
            catch (NotSupportedException e)
            {
                LoggingWrapper.Error(string.Format("Could not deserialize lock {0}", lockFilename), e); 
            }
            catch (UnauthorizedAccessException e)
            {
                LoggingWrapper.Error(string.Format("Could not deserialize lock {0}", lockFilename), e); 
            }
            catch (System.Security.SecurityException e)
            {
                LoggingWrapper.Error(string.Format("Could not deserialize lock {0}", lockFilename), e); 
            }
            return null;
        }

        /// <summary>
        /// Returns true when the file was deleted or was already absent, and false after logging
        /// one of the caught errors; it deletes the lock whoever wrote it.
        /// </summary>
        public static bool ForceUnlock(string lockFilename)
        {
            try
            {
                lockFilename = Path.GetFullPath(lockFilename);
                if (File.Exists(lockFilename))
                {
                    File.Delete(lockFilename); 
                }
                return true;
            }
            catch (ArgumentException e)
            {
                LoggingWrapper.Error(string.Format("Could not delete lock {0}", lockFilename), e);
                return false; 
            }
            catch (IOException e)
            {
                LoggingWrapper.Error(string.Format("Could not delete lock {0}", lockFilename), e);
                return false; 
            }
            catch (NotSupportedException e)
            {
                LoggingWrapper.Error(string.Format("Could not delete lock {0}", lockFilename), e);
                return false; 
            }
            catch (UnauthorizedAccessException e)
            {
                LoggingWrapper.Error(string.Format("Could not delete lock {0}", lockFilename), e);
                return false; 
            }
        }


        /// <summary>
        /// If serialization fails, nothing is written. IO and access errors are rethrown, so the
        /// repository constructor fails. Path, format and security errors are only logged, leaving
        /// no lock file. An existing file is overwritten.
        /// </summary>
        public void Lock()
        {
            LockIndicator indicator = LockIndicator.New();
            string str = null;
            try
            {
                str = JsonConvert.SerializeObject(indicator); 
            }
            catch(JsonException e)
            {
                LoggingWrapper.Error("Could not serialize lock for database", e);
                return; 
            }
            try
            {
                File.WriteAllText(_lockFilename, str);
            }
            catch (ArgumentException e)
            {
                LoggingWrapper.Error(string.Format("Could not create lock {0}", _lockFilename), e); 
            }
            catch (IOException e)
            {
                LoggingWrapper.Error(string.Format("Could not create lock {0}", _lockFilename), e); 
                throw;
            }
            catch (UnauthorizedAccessException e)
            {
                LoggingWrapper.Error(string.Format("Could not create lock {0}", _lockFilename), e); 
                throw;
            }
            catch (NotSupportedException e)
            {
                LoggingWrapper.Error(string.Format("Could not create lock {0}", _lockFilename), e); 
            }
            catch (System.Security.SecurityException e)
            {
                LoggingWrapper.Error(string.Format("Could not create lock {0}", _lockFilename), e); 
            }
        }

        /// <summary>
        /// Uses the path as given, without GetFullPath. Delete errors are logged and never thrown,
        /// so Dispose still goes on to clear the static instance.
        /// </summary>
        public void Unlock()
        {
            if(File.Exists(_lockFilename))
            {
                try
                {
                    File.Delete(_lockFilename); 
                }
                catch (ArgumentException e)
                {
                    LoggingWrapper.Error(string.Format("Could not delete lock {0}", _lockFilename), e);
                }
                catch (IOException e)
                {
                    LoggingWrapper.Error(string.Format("Could not delete lock {0}", _lockFilename), e); 
                }
                catch (NotSupportedException e)
                {
                    LoggingWrapper.Error(string.Format("Could not delete lock {0}", _lockFilename), e); 
                }
                catch (UnauthorizedAccessException e)
                {
                    LoggingWrapper.Error(string.Format("Could not delete lock {0}", _lockFilename), e); 
                }
            }
        }
    }
}
