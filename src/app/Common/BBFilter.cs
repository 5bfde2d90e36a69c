/*
 * Evaluates logic expressions against the current game state. Each token resolves to a number from
 * the character's inventory, then the config manager, then player preferences, and filters and
 * conditions test whether the result is positive.
 */
using System.Collections.Generic;
using UnityEngine;

public class BBFilter {
  private static BBLogicEvaluator evaluator = null;

  /// <summary>
  /// The evaluator is created on first use and shared by every later call.
  /// </summary>
  public static int evaluateString(string raw) {
    if (evaluator == null) {
      evaluator = new BBLogicEvaluator();
    }
    // A token falls through to the next source only while its quantity is still 0, so an inventory
    // count of 3 wins over a config value of 5; a config string "YES" counts as 1, and 0 comes
    // back when no game controller or character exists.
    return evaluator.evaluateString(raw, (string theToken) => {
      if (BBGameController.instance == null) { return 0; }
      if (BBGameController.instance.character == null) { return 0; }
      int quantity = BBGameController.instance.character.inventoryItemQuantity(theToken);
      if (quantity == 0 && BBConfigManager.instance.intForKey(theToken.ToLower()) > 0) {
        quantity = BBConfigManager.instance.intForKey(theToken.ToLower());
      }
      if (quantity == 0 && BBConfigManager.instance.stringForKey(theToken.ToLower()) == "YES") {
        quantity = 1;
      }
      if (quantity == 0 && PlayerPrefs.GetInt(theToken) > 0) {
        quantity = PlayerPrefs.GetInt(theToken);
      }
      return quantity;
    });
  }

  /// <summary>
  /// The result is inverted: a positive result or "none" (any case) returns false, and zero or a
  /// negative result returns true.
  /// </summary>
  public static bool checkFilter(Dictionary<string, object> record) {
    string value = record["value"] as string;
    if (value.ToLower() == "none") { return false; }
    int result = evaluateString(value);
    if (result > 0) { return false; }
    return true;
  }

  public static bool evaluate(string raw) {
    int result = evaluateString(raw);
    if (result > 0) { return true; }
    return false;
  }
}
