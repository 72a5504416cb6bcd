/*
 * Menu tree: each Submenu holds its own Submenu list, so nesting can go to any depth.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuStructureData {
	public int id;
	public string name;
	public List<Submenu> submenu;
}

public class Submenu{
	public string value;
	public string type;
	public List<Submenu> submenu;
}
