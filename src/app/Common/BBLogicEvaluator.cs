/*
 * evaluateString splits the expression into tokens with tokenize, then hands them to a fresh
 * Parser. The Parser is a recursive-descent parser with one method per precedence level: parseOr
 * calls parseAnd, and so on down through parseComparison, parseSum, parseProduct and parseUnary to
 * parsePrimary, with each level looping so its operators group left to right. Parsing and
 * evaluating happen in one pass, each method returning the value of the tokens it consumed, and
 * position is the only state they share. Any FormatException raised on the way, including one
 * thrown by tokenValue, is logged and becomes 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// Evaluates the book's filter and condition expressions to an int; comparisons and logic give 1 (true) or 0
// (false), and callers take a result > 0 as true. Operands are integers and tokens (item ids, config keys:
// letters, digits, '_' and '.'), a token's value coming from tokenValue. Operators, loosest first:
//   || | or      && & and      = == != <> < > <= >=      + -      * / %      unary - ! not      ( )
// e.g. "been_12 and not chosen_12_1", "(gold + 5) >= 10", "!Costume3Collected || luck > 2".
// A malformed expression is logged and gives 0; division by zero gives 0.
public class BBLogicEvaluator {

  public int evaluateString(string expression, Func<string, int> tokenValue) {
    if (expression == null || expression.Trim() == string.Empty) { return 0; }
    try {
      Parser parser = new Parser(tokenize(expression), tokenValue);
      int result = parser.parseOr();
      // Leftover tokens mean the text was not one whole expression: "1 2" stops after 1 and then
      // fails on "2".
      if (!parser.atEnd()) { throw new FormatException("unexpected '" + parser.peek() + "'"); }
      return result;
    }
    catch (FormatException e) {
      Debug.LogWarning("BBLogicEvaluator: cannot evaluate '" + expression + "': " + e.Message);
      return 0;
    }
  }

  /// <summary>
  /// These are checked before the single-character operators, so "&lt;=" becomes one token rather
  /// than "&lt;" followed by "=".
  /// </summary>
  static readonly string[] pairOperators = { "==", "!=", "<>", "<=", ">=", "&&", "||" };
  const string singleOperators = "()+-*/%=<>!&|";

  static bool isWordChar(char c) {
    return char.IsLetterOrDigit(c) || c == '_' || c == '.';
  }

  static List<string> tokenize(string expression) {
    List<string> tokens = new List<string>();
    int i = 0;
    while (i < expression.Length) {
      char c = expression[i];
      if (char.IsWhiteSpace(c)) { i++; continue; }
      // A run of word characters is one token, so "3x" and "1.5" are single tokens that
      // parsePrimary passes to tokenValue because they are not plain integers.
      if (isWordChar(c)) {
        int start = i;
        while (i < expression.Length && isWordChar(expression[i])) { i++; }
        tokens.Add(expression.Substring(start, i - start));
        continue;
      }
      if (i + 1 < expression.Length && Array.IndexOf(pairOperators, expression.Substring(i, 2)) >= 0) {
        tokens.Add(expression.Substring(i, 2));
        i += 2;
        continue;
      }
      if (singleOperators.IndexOf(c) >= 0) {
        tokens.Add(c.ToString());
        i++;
        continue;
      }
      throw new FormatException("unexpected character '" + c + "'");
    }
    return tokens;
  }

  class Parser {
    List<string> tokens;
    int position = 0;
    Func<string, int> tokenValue;

    public Parser(List<string> tokens, Func<string, int> tokenValue) {
      this.tokens = tokens;
      this.tokenValue = tokenValue;
    }

    public bool atEnd() { return position >= tokens.Count; }

    public string peek() { return atEnd() ? null : tokens[position]; }

    // takes the next token if it is one of options (words in any case)
    bool accept(params string[] options) {
      if (atEnd()) { return false; }
      foreach (string option in options) {
        if (string.Equals(tokens[position], option, StringComparison.OrdinalIgnoreCase)) {
          position++;
          return true;
        }
      }
      return false;
    }

    static int truth(bool value) { return value ? 1 : 0; }

    public int parseOr() {
      int value = parseAnd();
      // Both sides are always parsed, because their tokens must be consumed, so tokenValue runs
      // for every token even when the left side already decides the result.
      while (accept("||", "|", "or")) {
        int right = parseAnd();
        value = truth(value > 0 || right > 0);
      }
      return value;
    }

    int parseAnd() {
      int value = parseComparison();
      while (accept("&&", "&", "and")) {
        int right = parseComparison();
        value = truth(value > 0 && right > 0);
      }
      return value;
    }

    int parseComparison() {
      int value = parseSum();
      while (true) {
        // Comparisons chain on the 0 or 1 result: "3 > 2 > 1" is first (3 > 2) = 1, then 1 > 1,
        // giving 0.
        if (accept("=", "==")) { value = truth(value == parseSum()); }
        else if (accept("!=", "<>")) { value = truth(value != parseSum()); }
        else if (accept("<=")) { value = truth(value <= parseSum()); }
        else if (accept(">=")) { value = truth(value >= parseSum()); }
        else if (accept("<")) { value = truth(value < parseSum()); }
        else if (accept(">")) { value = truth(value > parseSum()); }
        else { return value; }
      }
    }

    int parseSum() {
      int value = parseProduct();
      while (true) {
        if (accept("+")) { value += parseProduct(); }
        else if (accept("-")) { value -= parseProduct(); }
        else { return value; }
      }
    }

    int parseProduct() {
      int value = parseUnary();
      while (true) {
        if (accept("*")) { value *= parseUnary(); }
        else if (accept("/")) { int right = parseUnary(); value = (right == 0) ? 0 : value / right; }
        else if (accept("%")) { int right = parseUnary(); value = (right == 0) ? 0 : value % right; }
        else { return value; }
      }
    }

    int parseUnary() {
      if (accept("-")) { return -parseUnary(); }
      // Any value <= 0 counts as false, so "!5" is 0 while "!0" and "!-2" are 1.
      if (accept("!", "not")) { return truth(parseUnary() <= 0); }
      return parsePrimary();
    }

    int parsePrimary() {
      if (atEnd()) { throw new FormatException("the expression ends too early"); }
      string token = tokens[position++];
      if (token == "(") {
        int value = parseOr();
        if (!accept(")")) { throw new FormatException("missing ')'"); }
        return value;
      }
      if (!isWordChar(token[0])) { throw new FormatException("unexpected '" + token + "'"); }
      int number;
      // NumberStyles.None accepts digits only, so a sign comes from parseUnary, and anything else,
      // such as "12_1", is looked up with tokenValue.
      if (int.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out number)) { return number; }
      return tokenValue(token);
    }
  }
}
