// SKELETON (part D replaces this file)
using System;

namespace FunctionCore
{
    public static partial class ManagedMethods
    {
        public static string[] ListTrashFiles(bool includeHidden) { throw new NotImplementedException(); }
    }
}
