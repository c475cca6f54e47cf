/*
 * Defines a predicate contract that evaluates an arbitrary object to true or false.
 */
namespace VALMELOR.Logical.BoolExpr {
	public interface BooleanExpression {
		public bool Eval(object obj);
	}
}
