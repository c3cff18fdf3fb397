namespace SOLRIFENEndpoints
{
    public class MachinePreferencesFileFactory : IMachinePreferencesFileFactory
    {
        /// <summary>
        /// Reads the file again on every call, so a change saved elsewhere is seen.
        /// </summary>
        public IMachinePreferencesFile GetPreferencesFile()
        {
            return new MachinePreferencesFile();
        }
    }
}
