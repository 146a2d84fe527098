/*
 * Computes the Levenshtein edit distance between two strings with a full dynamic-programming
 * table.
 */
namespace FENLARIA.BL.Extensions
{
  public static class StringExtensions
  {
    /// <summary>
    ///  Определяет диференциалный коэффициент - расстояние между двух строк
    /// </summary>
    public static int CalculateLevenshteinDistance(this string source, string target)
    {
      // A null or empty source needs one insert per target character, and a null target gives 0.
      if (string.IsNullOrEmpty(source))
      {
        return target?.Length ?? 0;
      }

      if (string.IsNullOrEmpty(target))
      {
        return source.Length;
      }

      var sourceLength = source.Length;
      var targetLength = target.Length;
      // dp[i, j] is the distance between the first i source characters and the first j target
      // characters.
      var dp = new int[sourceLength + 1, targetLength + 1];

      // Инициализация массива
      for (var i = 0; i <= sourceLength; i++)
      {
        dp[i, 0] = i;
      }

      for (var j = 0; j <= targetLength; j++)
      {
        dp[0, j] = j;
      }

      // Заполнение массива
      for (var i = 1; i <= sourceLength; i++)
      {
        for (var j = 1; j <= targetLength; j++)
        {
          // Each cell takes the cheapest of a delete, an insert or a substitution, which is free
          // on a match; for example, "cat" to "cut" gives 1.
          var cost = source[i - 1] == target[j - 1] ? 0 : 1;
          dp[i, j] = Math.Min(
              Math.Min(dp[i - 1, j] + 1, dp[i, j - 1] + 1),
              dp[i - 1, j - 1] + cost);
        }
      }

      return dp[sourceLength, targetLength];
    }

  }
}
