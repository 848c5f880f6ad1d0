/*
 * Converts null-terminated 8-bit or UTF-16 native strings into managed strings. An out-of-memory
 * failure returns an empty string instead of throwing.
 */
namespace PICLibV40
{
	using System;
	using System.Runtime.CompilerServices;


	/// <summary>
	/// char*文字列をString型へ変換するヘルパー
	/// </summary>
	internal class CLIString
	{

		unsafe public static string ToCLI(sbyte* input)
		{
			try
			{
				return new string(input);
			}
			catch (OutOfMemoryException)
			{
				return "";
			}
		}


		unsafe public static string ToCLI(char* input)
		{
			try
			{
				return new string(input);
			}
			catch (OutOfMemoryException)
			{
				return "";
			}
		}
	}
}
