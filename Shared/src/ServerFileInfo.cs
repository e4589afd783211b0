/*
 * Holds public string fields that describe one file entry: its names, type, descriptions, version
 * parts, size, path, URL, country, identifier and MD5 value.
 */
namespace Shared
{
  public class ServerFileInfo
  {
    public string name;
    public string file;
    public string type;
    public string typeBG;
    public string typeEN;
    public string version;
    public string verReleas;
    public string verMajor;
    public string verMinor;
    public string verBuild;
    public string fileSize;
    public string path;
    public string descrBG;
    public string descrEN;
    public string url;
    public string country;
    public string ident;
    public string md5;
  }
}
