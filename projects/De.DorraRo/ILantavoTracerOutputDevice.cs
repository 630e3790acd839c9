namespace De.DorraRo
{
    /// <summary>
    /// An output device of the tracer (e.g. a file); the tracer core creates the configured devices.
    /// </summary>
    public interface ILantavoTracerOutputDevice
    {
        /// <summary>
        /// The name of the trace device.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Open the output device to be ready to write.
        /// </summary>
        void Open();

        /// <summary>
        /// Close the output device.
        /// </summary>
        void Close();

        /// <summary>
        /// Returns true if the output device is currently open.
        /// </summary>
        bool IsWritable();

        /// <summary>
        /// Writes a new trace information message.
        /// </summary>
        void WriteTrace(string trace);

        /// <summary>
        /// Gets called at the beginning resp. end of a scope.
        /// </summary>
        void Update();

        /// <summary>
        /// Flushes the output device.
        /// </summary>
        void Flush();

        /// <summary>
        /// Returns the list of all available parameters.
        /// </summary>
        string[] GetAvailableParameters();

        /// <summary>
        /// Sets the value for the specified parameter.
        /// </summary>
        void SetParameter(string name, object value);
    }
}
