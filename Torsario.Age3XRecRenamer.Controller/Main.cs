using System;
using Torsario.Age3XRecRenamer.Model;

namespace Torsario.Age3XRecRenamer.Controller
{
	//--------------------------------------------------------------------------------
	// CLASS Main
	// Holds the main Logic
	//--------------------------------------------------------------------------------
	public class Main
	{
		//--------------------------------------------------------------------------------
		// METHOD OpenRecordedGame
		// Opens the specified recorded game and returns a RecordedGame Object
		//--------------------------------------------------------------------------------
		public RecordedGame OpenRecordedGame(String fileName)
		{
			// Each call builds a new RecordedGame from the file, so nothing is shared between
			// calls and the file is read again every time.
			return new RecordedGame(fileName);
		}


	}
}
