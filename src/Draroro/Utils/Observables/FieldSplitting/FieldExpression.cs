using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Google.Draroro.Utils.Observables.FieldSplitting
{
    /// <summary>
    /// Exception thrown when a <see cref="FieldExpression{TState,TField}"/> cannot be created as
    /// impossible field expression was supplied.
    /// </summary>
    public class FieldExpressionException : ArgumentException
    {
        public FieldExpressionException(string message) : base(message)
        {
        }
        public FieldExpressionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Visitor for <see cref="Expression"/> that builds the delegates used by <see cref="FieldHandler{TState,TField}"/>.
    /// </summary>
    internal class FieldExpressionVisitor<TState, TField> : ExpressionVisitor
    {
        // Map-related method names
        private const string MapFieldIndexerGetMethodName = "get_Item";
        private const string MapFieldContainsKeyMethodName = "ContainsKey";
        private const string MapFieldIndexerSetMethodName = "set_Item";
        private const string MapFieldRemoveMethodName = "Remove";

        // expected to be in the form: state => state.foo.bar[baz.a]
        private readonly Expression<Func<TState, TField>> _fullFieldExpression;
        private readonly ParameterExpression _fieldParameter;
        private List<FieldPathSegment> _path;
        private Location _location;

        private Expression _acceptingNode;
        private object _indexerArgumentIntermediate;

        // Expressions that will be compiled into delegates to implement various operation.
        private Expression _hasserBody;
        private Expression _setterBody;
        private Expression _removerBody;

        public FieldExpressionVisitor(Expression<Func<TState, TField>> fullFieldExpression)
        {
            _fullFieldExpression = Require.NotNull(fullFieldExpression);
            _fieldParameter = Expression.Parameter(typeof(TField));
        }

        public IReadOnlyList<FieldPathSegment> Path => _path;
        public Func<TState, TField> Getter { get; private set; }
        public Predicate<TState> Hasser { get; private set; }
        public Action<TState, TField> Setter { get; private set; }
        public Action<TState> Remover { get; private set; }

        public void Visit()
        {
            Check.True(_location == Location.FieldPathRoot && _path == null);

            var pathExpression = Visit(_fullFieldExpression.Body);

            // These were created during the visit, so they better be non-null.
            var hasserBody = Check.NotNull(_hasserBody);
            var setterBody = Check.NotNull(_setterBody);
            var removerBody = Check.NotNull(_removerBody);

            // Use lambda.Update to deal with reassigning the "body" of the lambda
            // to the updated path expression
            // ReSharper disable once PossibleNullReferenceException
            Getter = _fullFieldExpression
                .Update(pathExpression, _fullFieldExpression.Parameters)
                .Compile();

            var stateParameter = _fullFieldExpression.Parameters[0];
            Hasser = Expression.Lambda<Predicate<TState>>(hasserBody, stateParameter).Compile();
            Setter = Expression.Lambda<Action<TState, TField>>(setterBody, stateParameter, _fieldParameter).Compile();
            Remover = Expression.Lambda<Action<TState>>(removerBody, stateParameter).Compile();
        }

        public override Expression Visit(Expression node)
        {
            SetAccepting(node);
            var result = base.Visit(node);
            CheckAccepted();
            return result;
        }
        private void SetAccepting(Expression node)
        {
            CheckAccepted();
            _acceptingNode = node;
        }
        private void CheckAccepted()
        {
            if (_acceptingNode != null)
            {
                throw new FieldExpressionException($"Unaccepted {_acceptingNode.NodeType} node at {_location} location: {_acceptingNode}");
            }
        }
        private void AcceptIf(bool condition)
        {
            if (condition)
            {
                _acceptingNode = null;
            }
            CheckAccepted();
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            AcceptIf(_location == Location.FieldPath);
            _path = new List<FieldPathSegment>();
            return node;
        }
        private void AddToPath(FieldPathSegment segment)
        {
            if (_path == null)
            {
                throw new FieldExpressionException("Field did not start with lambda parameter");
            }
            _path.Add(segment);
        }

        protected override Expression VisitConstant(ConstantExpression node)
        {
            AcceptIf(_location == Location.IndexerArgumentRoot || _location == Location.IndexerArgument);
            // We're in `.foo.bar[baz.TheValue]` inside an indexer argument
            // (we are building a sub-expression for indexer argument)
            _indexerArgumentIntermediate = node.Value;
            return node;
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            switch (_location)
            {
                case Location.FieldPathRoot:
                    return VisitMemberInFieldPathRoot(node);
                case Location.FieldPath:
                    return VisitMemberInFieldPath(node);
                case Location.IndexerArgumentRoot:
                    return VisitMemberInIndexerArgumentRoot(node);
                case Location.IndexerArgument:
                    return VisitMemberInIndexerArgument(node);
            }
            return base.VisitMember(node);
        }

        /// <param name="node">Represents root `.foo` in `.foo.bar[baz.TheValue]`, hence `Location.FieldPathRoot`.</param>
        private Expression VisitMemberInFieldPathRoot(MemberExpression node)
        {
            _location = Location.FieldPath;
            var pathExpression = VisitMemberInFieldPath(node);
            var nullConstant = Expression.Constant(null, typeof(TField));

            _hasserBody = Expression.ReferenceNotEqual(pathExpression, nullConstant);
            _setterBody = Expression.Assign(pathExpression, _fieldParameter);
            _removerBody = Expression.Assign(pathExpression, nullConstant);

            return pathExpression;
        }
        /// <param name="node">Represents root `.foo` or `.foo.bar` in `.foo.bar[baz.TheValue]`, hence `Location.FieldPath`.</param>
        private Expression VisitMemberInFieldPath(MemberExpression node)
        {
            AcceptIf(node.Member.MemberType == MemberTypes.Property && node.Expression != null);
            var expression = node.Update(Visit(node.Expression));
            AddToPath(FieldPathSegment.Member(node.Member));
            return expression;
        }

        /// <param name="node">Represents `.TheValue` in `.foo.bar[baz.TheValue]`, hence `Location.IndexerArgumentRoot`.</param>
        private Expression VisitMemberInIndexerArgumentRoot(MemberExpression node)
        {
            _location = Location.IndexerArgument;
            VisitMemberInIndexerArgument(node);
            // We have to make sure result can be an argument too
            return Expression.Constant(_indexerArgumentIntermediate, node.Type);
        }
        /// <param name="node">Represents based on context `.baz` and `.TheValue` (but not `.bar`) in `.foo.bar[baz.TheValue]`,
        /// hence `Location.IndexerArgument`.</param>
        private Expression VisitMemberInIndexerArgument(MemberExpression node)
        {
            AcceptIf(node.Member.MemberType == MemberTypes.Field || node.Member.MemberType == MemberTypes.Property);
            Visit(node.Expression);
            try
            {
                _indexerArgumentIntermediate = node.Member switch {
                    PropertyInfo property => property.GetValue(_indexerArgumentIntermediate),
                    var field => ((FieldInfo)field).GetValue(_indexerArgumentIntermediate)
                };
            }
            catch (Exception e)
            {
                throw new FieldExpressionException($"Failed to evaluate indexer argument at {node}", e);
            }
            return node;
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            return _location switch {
                Location.FieldPathRoot => VisitMethodCallInFieldPathRoot(node),
                Location.FieldPath => VisitMethodCallInFieldPath(node),
                _ => base.VisitMethodCall(node)
            };
        }

        private MethodCallExpression VisitMethodCallInFieldPathRoot(MethodCallExpression node)
        {
            // `.foo[key]` is the most likely location when we find a method call
            _location = Location.FieldPath;
            var first = VisitMethodCallInFieldPath(node);

            var mapType = first.Method.DeclaringType;
            var keyType = first.Arguments[0].Type;

            // Find methods to execute these expressions on the index argument.
            // And create the main expressions on the argument.
            var hasserMethod = FindMethod(mapType, MapFieldContainsKeyMethodName, keyType);
            _hasserBody = Expression.Call(first.Object, hasserMethod, first.Arguments);

            var setterMethod = FindMethod(mapType, MapFieldIndexerSetMethodName, keyType, typeof(TField));
            _setterBody = Expression.Call(first.Object, setterMethod, first.Arguments.Append(_fieldParameter));

            var removerMethod = FindMethod(mapType, MapFieldRemoveMethodName, keyType);
            _removerBody = Expression.Call(first.Object, removerMethod, first.Arguments);

            return first;
        }
        private MethodCallExpression VisitMethodCallInFieldPath(MethodCallExpression node)
        {
            // Allow our Map extension methods, generic to TKey and TValue, here:
            AcceptIf(node.Method?.DeclaringType is {IsGenericType: true} t
                && node.Method.IsSpecialName && node.Method.Name == MapFieldIndexerGetMethodName
                && (t.GetGenericTypeDefinition() == typeof(Google.Protobuf.Collections.MapField<,>)
                    || t.GetGenericTypeDefinition() == typeof(Google.Draroro.Utils.Protobuf.TypedMapField<,>)));
            // We're in `.foo.bar[argument]` (field path root not yet reached), so visit the `argument` first
            _location = Location.IndexerArgumentRoot;
            var arguments = Visit(node.Arguments);
            var argument = _indexerArgumentIntermediate;
            _indexerArgumentIntermediate = null;
            if (argument == null)
            {
                throw new FieldExpressionException($"Unexpected null value for indexer argument at {node}");
            }

            // Now back to the the path `.foo.bar`
            _location = Location.FieldPath;
            var @object = Visit(node.Object);

            AddToPath(FieldPathSegment.Indexer(argument));
            return node.Update(@object, arguments);
        }

        private static MethodInfo FindMethod(Type methodDeclaringType, string methodName, params Type[] parameterTypes)
        {
            MethodInfo method;
            try
            {
                method = methodDeclaringType.GetMethod(methodName, parameterTypes);
            }
            catch (Exception e)
            {
                throw new FieldExpressionException($"Could not find {methodName} method in {methodDeclaringType.Name}", e);
            }
            if (method == null)
            {
                throw new FieldExpressionException($"Could not find {methodName} method in {methodDeclaringType.Name}");
            }
            return method;
        }

        // Location within the original field expression.
        private enum Location
        {
            FieldPathRoot, // expression root at `foo` in `.foo.bar[baz.xyz]`
            FieldPath, // traversal to root of `[...]`, i.e., `foo.bar` in `.foo.bar[baz.xyz]`
            IndexerArgumentRoot, // indexer argument root: `.xyz` in `.foo.bar[baz.xyz]`
            IndexerArgument, // indexer argument inside root: `.baz` and `.xyz` in `.foo.bar[baz.xyz]`
        }
    }

    /// <summary>
    /// Implementation of <see cref="IFieldHandler"/> that uses compiled expressions.
    /// </summary>
    internal sealed class FieldHandler<TState, TField> : IFieldHandler
    {
        // The expression handling:
        //
        // class Ex {
        //     [FieldPath]
        //     public FieldType ffff;

        //     [FieldPath]
        //     public ContainerType cccc;
        //     [FieldPath]
        //     public Dictionary<KeyType, FieldType> dict;
        // }
        //
        // state => state.path[key].to.field
        //          |-----------| |------|
        //          |             |
        //         "Path"         |
        //                        "Remainder"

        private readonly Func<TState, TField> _getter;
        private readonly Predicate<TState> _hasser;
        private readonly Action<TState, TField> _setter;
        private readonly Action<TState> _remover;

        private FieldHandler(IReadOnlyList<FieldPathSegment> path,
            Func<TState, TField> getter, Predicate<TState> hasser, Action<TState, TField> setter, Action<TState> remover)
        {
            Path = Require.NotNull(path);
            _getter = Require.NotNull(getter);
            _hasser = Require.NotNull(hasser);
            _setter = Require.NotNull(setter);
            _remover = Require.NotNull(remover);
        }

        /// <param name="field">Lambda that selects a field from state: `state => state.FooContainer.BarField[baz]`.</param>
        public static FieldHandler<TState, TField> Create(Expression<Func<TState, TField>> field)
        {
            var visitor = new FieldExpressionVisitor<TState, TField>(field);
            visitor.Visit();
            return new FieldHandler<TState, TField>(visitor.Path, visitor.Getter, visitor.Hasser, visitor.Setter, visitor.Remover);
        }

        public IReadOnlyList<FieldPathSegment> Path { get; }

        public override string ToString() => Path.Aggregate(new StringBuilder(typeof(TState).Name), (sb, pathSegment) => sb.Append(pathSegment)).ToString();

        // Part of the `IFieldHandler`.
        public TField GetField(TState state) => _getter(state);
        public FieldPresence GetFieldPresence(TState state)
        {
            try
            {
                return _hasser(state) ? FieldPresence.Present : FieldPresence.ContainerMissing;
            }
            catch (Exception e) when (e is NullReferenceException or KeyNotFoundException)
            {
                return FieldPresence.ContainerMissing;
            }
        }
        public void SetField(TState state, TField field) => _setter(state, field);
        public void RemoveField(TState state) => _remover(state);
    }
}
