// SKELETON (part I replaces this file)
using System;

namespace FunctionCore
{
    public static class ProgramInitAndShutdown
    {
        public static void CheckRegistration() { throw new NotImplementedException(); }
        public static void ReadArguments(string[] args) { throw new NotImplementedException(); }
    }
    public static class ActionSerializable
    {
        public static bool SaveReport { get; private set; }
        public static bool LoadDeleteListFromFile(string path) { throw new NotImplementedException(); }
    }
}
