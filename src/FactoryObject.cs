/*
 * Attribute that tags code with a name and numeric ID.
 */
using System;

public class FactoryObject : Attribute {
  public int ID;
  public string Name;

  /// <summary>
  /// The ID defaults to zero.
  /// </summary>
  public FactoryObject(string name) : this(name, 0) {}

  public FactoryObject(string name, int id) {
    Name = name;
    ID = id;
  }
}
