/*
 * Defines a command parameter that adds an input string and an output string to the base command
 * parameter, with all values fixed at construction because the setters are private.
 */
namespace De.Lantavo.GraphicsEngine
{
	using System;
	using De.DorraRo;

	public class LantavoGffCommandParameterEngineCall : LantavoGffCommandParameter
	{
		public string EngineCallInput { get; private set; }

		public string EngineCallOutput { get; private set; }

		[LantavoTraceEntryExit]
		public LantavoGffCommandParameterEngineCall(LantavoGffCommandType commandType, LantavoGffCommandPriority commandPriority, string engineCallInput, string engineCallOutput, object tag, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
			: base(commandType, commandPriority, tag, progressEventHandler)
		{
			// Both strings are stored as given, and no null or empty check is made here.
			EngineCallInput = engineCallInput;
			EngineCallOutput = engineCallOutput;
		}
	}
}
