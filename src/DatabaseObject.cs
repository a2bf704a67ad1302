/*
 * Identifies a database object by platform, server, database, type code and name, and treats two
 * instances as equal when all five fields match. The hash is taken from the dotted text of
 * ToString, so objects that compare equal also hash alike.
 */
namespace Syrenor.SqlSpec {
 internal class DatabaseObject {
  public Visible.Platform platform;
  public string database;
  public string xtype;
  public string name;
  public string server;
  public DatabaseObject(Visible.Platform platform, string server, string database, string xtype, string name) {
   this.platform = platform;
   this.database = database;
   this.xtype = xtype;
   this.name = name;
   this.server = server;
  }
  public override string ToString() {
   // A null field is written as empty text, so the dots still separate five positions.
   return string.Format("{0}.{1}.{2}.{3}.{4}", platform, server, database, xtype, name);
  }
  public static bool operator==(DatabaseObject lhs, DatabaseObject rhs) {
   // Checking references first makes two nulls equal, while a null on only one side is unequal.
   if(object.ReferenceEquals(lhs, rhs)) return true;
   if(object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null)) return false;
   return lhs.platform == rhs.platform
    && lhs.server == rhs.server
    && lhs.xtype == rhs.xtype
    && lhs.database == rhs.database
    && lhs.name	== rhs.name;
  }
  public static bool operator!=(DatabaseObject lhs, DatabaseObject rhs) {
   return !(lhs == rhs);
  }
  public override bool Equals(object o) {
   // The type test also fails for null, so Equals(null) returns false instead of throwing.
   if(!(o is DatabaseObject)) return false;
   return this == (DatabaseObject)o;
  }
  public override int GetHashCode() {
   return ToString().GetHashCode();
  }
 }
}
