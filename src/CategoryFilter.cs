/*
 * Serializable filter holding one format and age plus lists of themes, characters and languages.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CategoryFilter
{
public string 			 	format;
public string 			 	age;
public List<string>			theme;
public List<string>			characters;
public List<string>			language;
}
