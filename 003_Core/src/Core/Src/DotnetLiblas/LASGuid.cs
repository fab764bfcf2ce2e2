/*
 * Wraps a native guid handle from NativeMethods_Liblas in a disposable class with string
 * conversion and equality, and defines this library's exception type. Each LASGuid holds one
 * handle, obtained at construction and released through Dispose or the finalizer. The handle is
 * cleared after release so it is passed to the destroy call at most once per instance.
 */
namespace Core.Src.DotnetLiblas
{
    #region Exceptions

    [System.Serializable]
    public class LASException : System.ApplicationException
    {
        public LASException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Returns the message of the error that occured
        /// </summary>
        /// <param name="value">Error value</param>
        /// <returns>message</returns>
        public static string GetString(int value)
        {
            return "LibLAS exception";
        }
    }
    #endregion

    #region LASGuid
    public class LASGuid : System.IDisposable
    {
        /// <summary>
        /// Native handle this instance releases on dispose; Zero means already released.
        /// </summary>
        private System.IntPtr hguid;

        protected virtual void Dispose(bool disposing)
        {
            // The Zero check lets Dispose be called again safely: after the first release the
            // handle is cleared, so later calls and the finalizer skip the destroy.
            if (hguid != System.IntPtr.Zero)
            {
                NativeMethods_Liblas.LASGuid_Destroy(hguid);
                hguid = System.IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The handle is already released, so the finalizer has nothing left to do.
            System.GC.SuppressFinalize(this);
        }
        ~LASGuid()
        {
            Dispose(false);
        }

        public LASGuid()
        {
            this.hguid = NativeMethods_Liblas.LASGuid_Create();
        }


        /// <summary>
        /// The wrapper adopts the given handle, so disposing it passes that handle to
        /// LASGuid_Destroy.
        /// </summary>
        public LASGuid(System.IntPtr hGuid)
        {
            this.hguid = hGuid;
        }

        public LASGuid(string guidString)
        {
            this.hguid = NativeMethods_Liblas.LASGuid_CreateFromString(guidString);
        }

        // makes a string from the guid.
        public override string ToString()
        {
            return NativeMethods_Liblas.LASGuid_AsString(hguid);
        }

        internal System.IntPtr GetPointer()
        {
            return this.hguid;
        }

        // LASGuid equals LASGuid
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            LASGuid ptr = obj as LASGuid;
            if (ptr == null)
            {
                return false;
            }

            // The native call decides equality, and only a result of 1 counts as equal.
            if (NativeMethods_Liblas.LASGuid_Equals(hguid, ptr.GetPointer()) == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Hashes the native string form, so the hash follows whatever ToString returns.
            return ToString().GetHashCode();
        }

        // Compare LASGuid instances
        public bool Equals(LASGuid obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (NativeMethods_Liblas.LASGuid_Equals(hguid, obj.GetPointer()) == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
    #endregion
}
