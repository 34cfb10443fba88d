/*
 * Renames recorded-game files using names built from data read out of each recording.
 * RenameRecordedGames walks the given files and calls BuildNewFileName for each. That method opens
 * a RecordedGame and joins the prefix, each enabled field in array order, and the suffix, with the
 * teams field built by BuildTeamsString and BuildSingleTeamString. The result is stripped of the
 * characters in invalidChars, the same set ValidateFileNameChar checks for. The file then gets its
 * original directory and extension back, is capped in length and copied to the new name, and the
 * old file is optionally deleted.
 */
using System;
using System.IO;
using Torsario.Age3XRecRenamer.Model;

namespace Torsario.Age3XRecRenamer.Controller{
	public class Rename
	{
		public static Char[] invalidChars = new Char[] { '\\', '/', ':', '?', '*', '<', '>', '|' };

		public const int maxFileNameLength = 260;
		public const String fileExt = ".age3xrec";

		//--------------------------------------------------------------------------------
		// METHOD BuildNewFileName
		// returns the new given name (pathless)
		//--------------------------------------------------------------------------------
		public String BuildNewFileName(
			String fileName, 
			String prefix, 
			String fieldSeparator, 
			String playerSeparator, 
			String teamSeparator, 
			String suffix, 
			Boolean includeCiv, 
			String [] fieldNames, 
			Boolean [] fieldValues)
		{
			// A missing file yields an empty name without the recording being opened.
			if (!File.Exists(fileName))
			{
				return "";
			}

			RecordedGame rg = new RecordedGame(fileName);

			String	newFileName = prefix;
			Boolean firstField  = true;

			// fieldValues is indexed in step with fieldNames, so it must be at least as long;
			// fields are written in fieldNames order.
			for (int counter = 0;counter < fieldNames.Length ; counter ++)
			{
				if (fieldValues[counter])
				{
					// The field separator goes only between enabled fields, so "Map" and "Mode"
					// give "Map-Mode" with "-", and never a leading separator.
					if (!firstField)
						newFileName += fieldSeparator;

					switch(fieldNames[counter])
					{
						case "Teams":
							newFileName +=	BuildTeamsString(
												rg,
												playerSeparator,
												teamSeparator,
												includeCiv);
							break;

						case "Map":
							newFileName +=	rg.GameFileName;
							break;

						case "Mode":
							newFileName +=	rg.GameType;
							break;
						default:
							// Any enabled name other than the three cases stops the whole build
							// with an exception.
							throw new Exception("Configuration Error");
					}
					firstField = false;
				}
			}
			newFileName += suffix;
			// Stripping runs after the prefix, separators and suffix are added, so characters from
			// those are removed too.
			newFileName = RemoveInvalidChars(newFileName);

			return newFileName;
		}

		//--------------------------------------------------------------------------------
		// METHOD ValidateFileNameChar
		// Validates the given String for invalid filenames
		//--------------------------------------------------------------------------------
		public Boolean ValidateFileNameChar(String text)
		{
			if(text.IndexOfAny(invalidChars) == -1)
			{
				return true;
			}
			else
			{
				return false;
			}
		}


		//--------------------------------------------------------------------------------
		// METHOD RenameRecordedGames
		// Does the actual renaming using the given parameters
		//--------------------------------------------------------------------------------
		public void RenameRecordedGames(
			String [] fileNames,
			String prefix,
			String fieldSeparator,
			String playerSeparator,
			String teamSeparator,
			String suffix,
			Boolean includeCiv,
			Boolean deleteOldFile,
			String [] fieldNames,
			Boolean [] fieldValues)
		{
			foreach (String fileName in fileNames)
			{
				// Keeps everything up to and including the last directory separator. A name
				// without one gives an empty path.
				String path			= fileName.Substring(0,fileName.LastIndexOf(Path.DirectorySeparatorChar) +1);
				// The text from the original name's last dot onward is appended, so the extension
				// is kept as it was.
				String newName		= BuildNewFileName(
											fileName,
											prefix,
											fieldSeparator,
											playerSeparator,
											teamSeparator,
											suffix,
											includeCiv,
											fieldNames, 
											fieldValues) +
											fileName.Substring(fileName.LastIndexOf('.'));

				String newFileName	= path + newName;

				
				// Names of 260 characters or more are cut: for 300 characters, the first 250 (260
				// - 9 - 1) are kept and ".age3xrec" is added, giving 259.
				if (newFileName.Length > maxFileNameLength - 1)
				{
					newFileName = newFileName.Substring(0, maxFileNameLength - fileExt.Length -1) +fileExt;
				}

				// The exception ends the loop, so files earlier in the array stay renamed and
				// later ones are not touched.
				if (File.Exists(newFileName))
				{
					// we can't overwrite existing files!
					throw new System.Exception("Could not rename file '" + fileName + "'. This folder already contains a file named '" + newName + "'.");
				}


				File.Copy(fileName, newFileName, false);

				// The delete comes after the copy, so if the copy throws, the original file is
				// left in place.
				if (deleteOldFile)
				{
					File.Delete(fileName);
				}
			}
		}

		//--------------------------------------------------------------------------------
		// METHOD BuildTeamsString
		// Build the teams String to be included in the filename
		//--------------------------------------------------------------------------------
		private String BuildTeamsString(RecordedGame rg,
			String playerSeparator,
			String teamSeparator,
			Boolean includeCiv
			)
		{
			String returnString		= "";

			// In free-for-all, each player counts as a team: players 1 to GameNumPlayers (counter
			// + 1, so IDs start at 1) are joined by teamSeparator, e.g. "A vs B vs C" with " vs ".
			if(rg.GameFreeForAll == true)
			{
				for(int counter = 0 ; counter < rg.GameNumPlayers ; counter++)
				{
					if (counter != 0)
						returnString += teamSeparator;

					RecordedGame.PlayerInfo	playerInfo	= rg.GetPlayerInfo(counter + 1);
											
					returnString +=	playerInfo.name ;

					if (includeCiv)
					{
						returnString += "(" + playerInfo.civ + ")";
					}
				}
			}
			else
			{
				returnString += BuildSingleTeamString(
					rg,
					rg.Team1Members,
					playerSeparator,
					includeCiv
					);

				// Only two teams are written, Team1Members then Team2Members, with one team
				// separator between them.
				returnString += teamSeparator;

				returnString += BuildSingleTeamString(
					rg,
					rg.Team2Members,
					playerSeparator,
					includeCiv
					);
			}

			return returnString;

		}

		private String BuildSingleTeamString(RecordedGame rg, int [] teamMembers,
			String playerSeparator,
			Boolean includeCiv
			)
		{
			String returnString		= "";
			Boolean first			= true;

			foreach(int playerID in teamMembers)
			{
				// An ID of zero or less ends the member list; any entries after it are ignored.
				if (playerID <= 0)
					break;

				RecordedGame.PlayerInfo	playerInfo	= rg.GetPlayerInfo(playerID);

				if (!first) 
					returnString += playerSeparator;
				
				returnString +=	playerInfo.name ;

				if (includeCiv)
				{
					returnString += "(" + playerInfo.civ + ")";
				}

				first = false;
			}

			return returnString;

		}

		//--------------------------------------------------------------------------------
		// METHOD RemoveInvalidChars
		// removes the invalid chars from the provided name.
		//--------------------------------------------------------------------------------
		private String RemoveInvalidChars(String name)
		{
			Int32 invalidPos;

			// The name is searched again after each removal, so "a:b?c" becomes "abc" after two
			// passes.
			while ( (invalidPos = name.IndexOfAny(invalidChars)) != -1)
			{
				name = name.Remove(invalidPos,1);
			}

			return name;
		}
	}
}
