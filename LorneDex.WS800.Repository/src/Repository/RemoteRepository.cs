/*
 * Both extension methods on Preset return true at once without using the preset.
 */
using LorneDex.WS800.Model;
using System;

namespace LorneDex.WS800.Repository.Repository
{
    public static class RemoteRepository
    {
        public static Boolean Save(this Preset preset)
        {
            return true;
        }

        public static Boolean Load(this Preset preset)
        {
            return true;
        }
    }
}
