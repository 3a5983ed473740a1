/*
 * Parses postfix rule text into a tree of Rule nodes. The tree can then be evaluated as 16-bit
 * integers against a MIRINIAItemSource, or printed back in infix form. Parse classifies each
 * whitespace-separated token and works with a stack: literals and enum names push leaf nodes,
 * while operators and functions pop their operands and push a new node. Eval and
 * PrettyPrintInternal recurse down the tree, and enum leaves look up their values and labels
 * through the source's item definitions. The operator tables in BinaryExpression and
 * UnaryExpression set each operator's precedence, and the printer uses it to decide where
 * parentheses go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelviLia
{
    /// <summary>
    /// Thrown by FunctionExpression.Eval, which throws it for every function node, with the
    /// function name in the message.
    /// </summary>
    public class NoSuchFunctionException : ApplicationException
    {
        public NoSuchFunctionException(string s) : base(s) { }
    }

    public class NoSuchVariableException : ApplicationException
    {
        public NoSuchVariableException(string s) : base(s) { }
    }

    public abstract class Rule
    {
        /// <summary>
        /// Evaluate this node
        /// </summary>
        /// <param name="env">Environment being used for evaluation</param>
        /// <returns>short integer result</returns>
        public abstract Int16 Eval(MIRINIAItemSource env);

        /// <summary>
        /// priority is the binding strength the parent requires; an operator node whose own
        /// priority is lower wraps its output in parentheses before appending it to sb.
        /// </summary>
        public abstract void PrettyPrintInternal(MIRINIAItemSource env, int priority, StringBuilder sb);

        /// <summary>
        /// Composite nodes yield their children's names from left to right; the leaf types shown
        /// here yield none.
        /// </summary>
        public abstract IEnumerable<string> GetReferencedItems();
        
        #region useful static methods
        public static Int16 BoolAsInt16(bool b)
        {
            return b ? (Int16)1 : (Int16)0;
        }

        /// <summary>
        /// Truth values are produced as 1 and 0, but any nonzero Int16 reads as true, so 5 and -1
        /// both count as true.
        /// </summary>
        public static bool Int16AsBool(Int16 i)
        {
            return (i != 0);
        }

        /// <summary>
        /// Starts at priority 0, which is below every operator priority, so the outermost
        /// expression is never parenthesized.
        /// </summary>
        public string PrettyPrint(MIRINIAItemSource env)
        {
            StringBuilder sb = new StringBuilder();
            PrettyPrintInternal(env, 0, sb);
            return sb.ToString();
        }

        public static Rule Parse(string rule)
        {
            // Null or empty text yields a rule that evaluates to 1. Whitespace-only text passes
            // this check, splits into no tokens and then fails at the final Pop with
            // InvalidOperationException.
            if (rule == null || rule == "")
            {
                return new TrueExpression();
            }
            // RemoveEmptyEntries ensures every token has at least one character, which
            // IntegerExpression.IsInteger relies on when it reads the first character.
            string[] TokenStrings = rule.Split(new string[] { " ", "\t", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            Stack<Rule> EvalStack = new Stack<Rule>();   // stack with no size limit
            foreach (string s in TokenStrings)
            {
                TokenType t = ClassifyToken(s);
                Rule r;
                switch (t)
                {
                    case TokenType.Integer:
                        // Only tokens starting with a digit reach this case. Int16.Parse throws
                        // for text such as 12a or values above 32767; negatives are written with
                        // the unary operator, e.g. 5 _ for -5.
                        r = new IntegerExpression(Int16.Parse(s));
                        break;
                    case TokenType.Enum:
                        r = new EnumExpression(s);
                        break;
                    case TokenType.Func:
                        // A function takes exactly one argument: the most recently pushed subtree.
                        r = new FunctionExpression(s, EvalStack.Pop());
                        break;
                    case TokenType.UnaryOp:
                    {
                        Rule Arg = EvalStack.Pop();
                        r = new UnaryExpression(s, Arg);
                        break;
                    }
                    case TokenType.BinaryOp:
                    {
                        // Right is popped first because it was pushed last. For 7 2 - the stack
                        // holds 7 then 2, so the node computes 7 - 2 = 5, not 2 - 7.
                        Rule Right = EvalStack.Pop();
                        Rule Left = EvalStack.Pop();
                        r = new BinaryExpression(s, Left, Right);
                        break;
                    }
                    // Only Item tokens reach this case, since every other TokenType has its own
                    // branch above.
                    default:
                        throw new ArgumentException(string.Format("Unrecognized token: {0}", s));
                }
                EvalStack.Push(r);
            }
            // If no node was ever pushed, or an operator found too few operands, the stack empties
            // and Pop throws InvalidOperationException.
            return EvalStack.Pop();
        }
        #endregion

        enum TokenType { Item, Enum, BinaryOp, UnaryOp, Func, Integer };

        /// <summary>
        /// Order matters: operators are tested first, then the f prefix, then the e prefix, then a
        /// leading digit. So fe is a function, and 3e is classed as an integer, which Int16.Parse
        /// then rejects.
        /// </summary>
        static TokenType ClassifyToken(string e)
        {
            if (UnaryExpression.IsUnaryOperator(e)) return TokenType.UnaryOp;
            else if (BinaryExpression.IsBinaryOperator(e)) return TokenType.BinaryOp;
            else if (FunctionExpression.IsFunction(e)) return TokenType.Func;
            else if (EnumExpression.IsEnumerationValue(e)) return TokenType.Enum;
            else if (IntegerExpression.IsInteger(e)) return TokenType.Integer;
            else return TokenType.Item;
        }
    }

    public class BinaryExpression : Rule
    {
        #region binary op info stuff
        /// <summary>
        /// One row of the operator table: the printed symbol, a precedence where larger binds
        /// tighter, and the 16-bit operation.
        /// </summary>
        class OpInfo
        {
            public string Symbol;
            public int Priority;
            public BinOpFunc Func;
            public OpInfo(string s, int p, BinOpFunc f)
            {
                Symbol = s;
                Priority = p;
                Func = f;
            }
        }
        OpInfo Info;
        Rule Left;
        Rule Right;
        delegate Int16 BinOpFunc(Int16 left, Int16 right);
        /// <summary>
        /// Results are cast back to Int16, so out-of-range values wrap in the default unchecked
        /// context: 200 200 * gives 40000, stored as -25536, and 1 16 &lt;&lt; gives 65536, stored
        /// as 0. Division or remainder by zero throws DivideByZeroException. Comparison and logical
        /// operators produce 1 or 0.
        /// </summary>
        static OpInfo[] BinaryOps = 
        {
            new OpInfo("*", 7,((left,right)=>(Int16)(left*right))),
            new OpInfo("/", 7,((left,right)=>(Int16)(left/right))),
            new OpInfo("%", 6,((left,right)=>(Int16)(left%right))),
            new OpInfo("<<", 5,((left,right)=>(Int16)(left<<right))),
            new OpInfo(">>", 5,((left,right)=>(Int16)(left>>right))),
            new OpInfo("+", 4,((left,right)=>(Int16)(left+right))),
            new OpInfo("-", 4,((left,right)=>(Int16)(left-right))),
            new OpInfo("<=", 3,((left,right)=>BoolAsInt16(left<=right))),
            new OpInfo(">=", 3,((left,right)=>BoolAsInt16(left>=right))),
            new OpInfo("==", 3,((left,right)=>BoolAsInt16(left==right))),
            new OpInfo("!=", 3,((left,right)=>BoolAsInt16(left!=right))),
            new OpInfo("<", 3,((left,right)=>BoolAsInt16(left<right))),
            new OpInfo(">", 3,((left,right)=>BoolAsInt16(left>right))),
            new OpInfo("^", 2,((left,right)=>(Int16)(left^right))),
            new OpInfo("|", 2,((left,right)=>(Int16)(left|right))),
            new OpInfo("&", 2,((left,right)=>(Int16)(left&right))),
            new OpInfo("&&", 1,((left,right)=>BoolAsInt16(Int16AsBool(left)&&Int16AsBool(right)))),
            new OpInfo("||", 1,((left,right)=>BoolAsInt16(Int16AsBool(left)||Int16AsBool(right))))
        };
        public static bool IsBinaryOperator(string op)
        {
            return GetOpInfoIndex(op) >= 0;
        }

        static int GetOpInfoIndex(string op)
        {
            // Matches the whole symbol exactly, so < and <= are separate entries; returns -1 when
            // nothing matches.
            return Array.FindIndex<OpInfo>(BinaryOps, oi => oi.Symbol == op);
        }
        #endregion

        #region methods
        public BinaryExpression(string op, Rule left, Rule right)
        {
            // Parse calls this only after IsBinaryOperator has matched; an unknown symbol would
            // give index -1 and an IndexOutOfRangeException.
            Info = BinaryOps[GetOpInfoIndex(op)];
            Left = left;
            Right = right;
        }

        public override short Eval(MIRINIAItemSource env)
        {
            // Both operands are evaluated before the operator runs, so && and || do not
            // short-circuit: a function node on the right still throws even when the left side is
            // 0.
            return Info.Func(Left.Eval(env),Right.Eval(env));
        }

        public override void PrettyPrintInternal(MIRINIAItemSource env, int priority, StringBuilder sb)
        {
            // Example: in 1 2 + 3 * the + node (priority 4) is printed under * (priority 7) and
            // becomes (1 + 2) * 3, while 1 2 * 3 + prints 1 * 2 + 3 with no parentheses.
            bool NeedParens=(Info.Priority<priority);
            if(NeedParens) sb.Append('(');
            // The left child gets the same priority, so a left-leaning chain such as 9 4 - 2 -
            // prints 9 - 4 - 2 without parentheses.
            Left.PrettyPrintInternal(env, Info.Priority, sb);
            sb.Append(" "+Info.Symbol+" ");
            // The right child gets one priority higher than this node, so "a b c - -"
            // prints "a - (b - c)" with parentheses.
            Right.PrettyPrintInternal(env, Info.Priority + 1, sb);
            if(NeedParens) sb.Append(')');
        }

        public override IEnumerable<string> GetReferencedItems()
        {
            foreach (string s in Left.GetReferencedItems()) yield return s;
            foreach (string s in Right.GetReferencedItems()) yield return s;
        }
        #endregion

    }

    public class UnaryExpression : Rule
    {
        #region unary op info stuff
        class OpInfo
        {
            public string Symbol;
            public int Priority;
            public UnOp Func;
            public OpInfo(string s, int p, UnOp f)
            {
                Symbol = s;
                Priority = p;
                Func = f;
            }
        }
        delegate Int16 UnOp(Int16 arg);
        /// <summary>
        /// All three operators have priority 8, above the highest binary priority of 7, so they
        /// bind tighter than any binary operator. _ negates, and negating -32768 wraps back to
        /// -32768; ! maps 0 to 1 and any nonzero value to 0; ~ flips all bits, so 0 becomes -1.
        /// </summary>
        static OpInfo[] UnaryOps = 
        {
            new OpInfo("_", 8,(arg=>(Int16)(-arg))),
            new OpInfo("!", 8,(arg=>BoolAsInt16(!Int16AsBool(arg)))),
            new OpInfo("~", 8,(arg=>(Int16)(~arg))),
        };
        #endregion

        OpInfo Info;
        Rule Arg;

        #region methods
        public UnaryExpression(string op, Rule arg)
        {
            Info = UnaryOps[GetOpInfoIndex(op)];
            Arg = arg;
        }

        public static bool IsUnaryOperator(string op)
        {
            return GetOpInfoIndex(op) >= 0;
        }

        static int GetOpInfoIndex(string op)
        {
            return Array.FindIndex<OpInfo>(UnaryOps, oi => oi.Symbol == op);
        }

        public override Int16 Eval(MIRINIAItemSource env)
        {
            return Info.Func(Arg.Eval(env));
        }

        public override void PrettyPrintInternal(MIRINIAItemSource env, int priority, StringBuilder sb)
        {
            bool NeedParens = (Info.Priority < priority);
            if (NeedParens) sb.Append('(');
            // The table symbol _ is printed as a minus sign, so 5 _ prints -5 and 1 2 + _ prints
            // -(1 + 2).
            if (Info.Symbol == "_")
            {
                sb.Append('-');
            }
            else
            {
                sb.Append(Info.Symbol);
            }
            // Passing the same priority lets stacked unary operators print without parentheses,
            // e.g. 5 _ ! prints !-5.
            Arg.PrettyPrintInternal(env, Info.Priority, sb);
            if (NeedParens) sb.Append(')');
        }

        public override IEnumerable<string> GetReferencedItems()
        {
            foreach (string s in Arg.GetReferencedItems()) yield return s;
        }
        #endregion
    }

    public class EnumExpression : Rule
    {
        string Ident;
        public EnumExpression(string ident)
        {
            Ident = ident;
        }

        public override Int16 Eval(MIRINIAItemSource env)
        {
            // The value is looked up in the source's item definitions each time the node is
            // evaluated, then cast to Int16.
            return (Int16)(env.ItemDef.GetEnumByIdentifier(Ident).Value);
        }
        public static bool IsEnumerationValue(string ev)
        {
            // Parse tests this only after the operator and f-prefix checks, so a token starting
            // with lowercase e that gets this far becomes an enum name.
            return ev.StartsWith("e");
        }

        public override void PrettyPrintInternal(MIRINIAItemSource env, int priority, StringBuilder sb)
        {
            MIRINIAEnum fscenum = env.ItemDef.GetEnumByIdentifier(Ident);
            // Prints the description in double quotes when it is not empty, otherwise the bare
            // name; enum leaves never add parentheses.
            bool HasDesc = fscenum.Description != string.Empty;
            if (HasDesc)
            {
                sb.Append('"');
                sb.Append(fscenum.Description);
                sb.Append('"');
            }
            else
            {
                sb.Append(fscenum.Name);
            }
        }

        public override IEnumerable<string> GetReferencedItems()
        {
            yield break;
        }
    }
    public class FunctionExpression : Rule
    {
        string Func;
        Rule Arg;
        public FunctionExpression(string func, Rule arg)
        {
            Func = func;
            Arg = arg;
        }

        public static bool IsFunction(string sFunc)
        {
            // Any non-operator token starting with lowercase f is parsed as a one-argument
            // function.
            return sFunc.StartsWith("f");
        }

        public override Int16 Eval(MIRINIAItemSource env)
        {
            throw new NoSuchFunctionException(string.Format("The Rule function {0} is not implemented", Func));
        }

        public override void PrettyPrintInternal(MIRINIAItemSource env, int priority, StringBuilder sb)
        {
            sb.Append(Func);
            sb.Append('(');
            // The argument is printed at priority 0 because the surrounding parentheses already
            // delimit it, e.g. 1 2 + fabs prints fabs(1 + 2).
            Arg.PrettyPrintInternal(env,0,sb);
            sb.Append(')');
        }

        public override IEnumerable<string> GetReferencedItems()
        {
            foreach (string s in Arg.GetReferencedItems()) yield return s;
        }
    }
    public class IntegerExpression : Rule
    {
        Int16 Int;
        public IntegerExpression(Int16 i)
        {
            Int = i;
        }

        public static bool IsInteger(string i)
        {
            // Only the first character is checked; Int16.Parse in Parse does the full validation.
            return char.IsDigit(i[0]);
        }

        public override Int16 Eval(MIRINIAItemSource env)
        {
            return Int;
        }

        public override void PrettyPrintInternal(MIRINIAItemSource env, int priority, StringBuilder sb)
        {
            sb.Append(Int);
        }

        public override IEnumerable<string> GetReferencedItems()
        {
            yield break;
        }
    }

    /// <summary>
    /// Returned by Parse for null or empty text; evaluates to 1 and prints Always true.
    /// </summary>
    public class TrueExpression : Rule
    {
        public override Int16 Eval(MIRINIAItemSource env)
        {
            return 1;
        }

        public override void PrettyPrintInternal(MIRINIAItemSource env, int priority, StringBuilder sb)
        {
            sb.Append("Always true");
        }

        public override IEnumerable<string> GetReferencedItems()
        {
            yield break;
        }
    }

    public class RulesEngine
    {
        public RulesEngine()
        {
        }
    }
}
