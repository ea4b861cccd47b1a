// Stand-in for the hosting plug-in: sends each command-line argument as a payload to the
// extension in the stand-in organization, and prints the JSON reply or the message of a request
// that throws.
using System;

using (StandInHost host = new StandInHost())
{
	foreach (string payload in args)
	{
		try
		{
			Console.WriteLine(host.Send(payload));
		}
		catch (Exception e)
		{
			Console.WriteLine(e.Message);
		}
	}
}
