/*
 * Holds parallel key and translation lists in which each translation sits at the same position as
 * its key. LoadLanguage fills both lists from one file through TextLoader, lookups map a key to
 * its position, AddString appends to both, and SaveFile writes them back as key=value lines.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class StringStorage
{
	List<string> Indexes;
	List<string> Translations;
	
	public StringStorage() {}
	
	
	public void LoadLanguage(string Language)
	{
		
		if(Indexes != null)
		{
			Indexes.Clear();
		}
		if(Translations != null)
		{
			Translations.Clear();
		}
		Indexes = TextLoader.LoadTranslationFile(Language, true);
		Translations = TextLoader.LoadTranslationFile(Language, false);
				
	}
	
	public void Clear()
	{
		if(Indexes != null)
		{
			Indexes.Clear();
		}
		if(Translations != null)
		{
			Translations.Clear();
		}
	}
	
	public string GetString(string Index)
	{		
		try{
			// An unknown key gives IndexOf -1, which throws and returns "Error."; if a key appears
			// twice, the first match is used.
			return Translations[Indexes.IndexOf(Index)];
		}catch{
			return ("Error.");	
		}	
	}
	
	public void SetString(string Index, string aValue)
	{
		try{
			// Setting an unknown key does nothing, because the exception is swallowed.
			Translations[Indexes.IndexOf(Index)] = aValue;
		} catch{}

	}
	
	public void AddString(string Index, string aValue){
		
		if(Indexes == null){
			Indexes = new List<string>();
		}
		
		if(Translations == null){
			Translations = new List<string>();
		}
		
		Indexes.Add(Index);
		Translations.Add(aValue);
		
	}
	
	public void SaveFile(string FileName)
	{
		using (StreamWriter outputFile = new StreamWriter(FileName)){
			
			for(int Count = 0; Count < Indexes.Count; Count++){
				outputFile.WriteLine(Indexes[Count] + "=" + Translations[Count]);
			}
		}
	}
}
