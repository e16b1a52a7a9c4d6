/*
 * Builds the bridge's JSON replies by hand with StringBuilder. Each public method writes a fixed
 * object shape and passes every string value through Quote, so quotes, backslashes and control
 * characters cannot break the output. DeviceList and ScanSuccess always write errCode 0, while
 * Error writes whatever code it is given.
 */
namespace Reflex.Twain32Bridge;

using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Sérialisation JSON volontairement minimale des réponses du pont (noms de
/// sources TWAIN, états et messages d'erreur) : pas besoin d'une bibliothèque
/// de sérialisation pour ça.
/// </summary>
static class Json
{
    /// <summary>
    /// Résultat de <c>list</c> : <c>{"errCode":0,"devices":["Source A","Source B"]}</c>.
    /// </summary>
    internal static string DeviceList(IEnumerable<string> devices)
    {
        var sb = new StringBuilder();

        sb.Append("{\"errCode\":0,\"devices\":[");

        // The flag keeps a comma from being written before the first name. An empty sequence gives
        // {"errCode":0,"devices":[]}.
        var first = true;

        foreach (var d in devices)
        {
            if (!first)
            {
                sb.Append(',');
            }

            sb.Append(Quote(d));

            first = false;
        }

        sb.Append("]}");

        return sb.ToString();
    }

    /// <summary>Résultat de <c>scan</c> réussi : état + chemin du fichier image produit.</summary>
    internal static string ScanSuccess(string file)
    {
        var sb = new StringBuilder();

        sb.Append("{\"errCode\":0,\"state\":\"Success\",\"file\":")
          .Append(Quote(file))
          .Append('}');

        return sb.ToString();
    }

    /// <summary>Erreur structurée : <c>{"errCode":...,"state":"...","errLib":"..."}</c>.</summary>
    internal static string Error(int errCode, string state, string errLib)
    {
        var sb = new StringBuilder();

        sb.Append("{\"errCode\":").Append(errCode)
          .Append(",\"state\":").Append(Quote(state))
          .Append(",\"errLib\":").Append(Quote(errLib))
          .Append('}');

        return sb.ToString();
    }

    /// <summary>Guillemets + échappements les plus courants (<c>\"</c>, <c>\\</c>, contrôles).</summary>
    private static string Quote(string value)
    {
        // A null value becomes an empty JSON string "" rather than the literal null.
        value ??= string.Empty;

        // The initial capacity covers the value plus the two surrounding quotes. Escapes can still
        // make the builder grow.
        var sb = new StringBuilder(value.Length + 2);

        sb.Append('"');

        foreach (var c in value)
        {
            switch (c)
            {
                case '"':
                    sb.Append("\\\"");
                    break;
                case '\\':
                    sb.Append("\\\\");
                    break;
                case '\n':
                    sb.Append("\\n");
                    break;
                case '\r':
                    sb.Append("\\r");
                    break;
                case '\t':
                    sb.Append("\\t");
                    break;
                case '\b':
                    sb.Append("\\b");
                    break;
                case '\f':
                    sb.Append("\\f");
                    break;
                default:
                    if (c < ' ')
                    {
                        sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        sb.Append(c);
                    }

                    break;
            }
        }

        // The closing quote is appended even for an empty value, which gives "".
        sb.Append('"');

        return sb.ToString();
    }
}
