/*
 * Reads a text asset from Resources line by line as key=value pairs. It returns either the keys or
 * the values in file order, so two calls give parallel lists. Reading stops at the first empty
 * line.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class TextLoader
{
	
	 public static List<string> LoadTranslationFile(string FileName, bool LoadIndexes_true_LoadTranslation_false)
	 {
	 	
		List<string> temp = new List<string>();
		
        TextAsset myFile = Resources.Load(FileName) as TextAsset;

        string dataAsString = myFile.text;
		
		StringReader myReader = new StringReader(dataAsString);
		

		string CurrentLine = myReader.ReadLine();
		
		while(!string.IsNullOrEmpty(CurrentLine))
		{
			
			// The split is at the first '=': "Title=Hi=There" gives the key "Title" and the value
			// "Hi=There".
			string Identif = CurrentLine.Remove( CurrentLine.IndexOf("="), CurrentLine.Length - CurrentLine.IndexOf("=")); 
			string Translat = CurrentLine.Remove(0,CurrentLine.IndexOf("=")+1);
			
			
			if(LoadIndexes_true_LoadTranslation_false == true ){	
				temp.Add(Identif);
			}
			
			if(LoadIndexes_true_LoadTranslation_false == false){
				
				
				// A literal backslash-n in a value becomes a real line break.
				Translat = Translat.Replace("\\n", Environment.NewLine);
				
				temp.Add(Translat);
			}
			

			
			CurrentLine = myReader.ReadLine();
			
		} 
		
		return temp;
		
	 }
	
}
