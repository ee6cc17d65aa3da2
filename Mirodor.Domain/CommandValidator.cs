using System.Linq.Expressions;
using FluentValidation;
using FluentValidation.Results;

namespace Mirodor.Domain;

/// <summary>
/// 命令校验。A command declares its rules in <see cref="Validation"/>; they are checked against
/// the current property values each time <see cref="ValidationResult"/> is read.
/// </summary>
/// <typeparam name="T">the command itself</typeparam>
public abstract class CommandValidator<T> : ICommand where T : CommandValidator<T>
{
    /// <summary>
    /// Built on first use and never serialized, so the command stays a plain data object when it
    /// crosses a grain call.
    /// </summary>
    [NonSerialized]
    private InlineValidator<T> _validator;

    /// <summary>
    /// 校验规则
    /// </summary>
    protected abstract void Validation();

    /// <summary>
    /// 规则
    /// </summary>
    protected IRuleBuilderInitial<T, TProperty> RuleFor<TProperty>(Expression<Func<T, TProperty>> expression)
    {
        return Validator.RuleFor(expression);
    }

    /// <summary>
    /// 规则，带显示名称
    /// </summary>
    protected IRuleBuilderInitial<T, TProperty> RuleFor<TProperty>(Expression<Func<T, TProperty>> expression, string displayName)
    {
        return Validator.RuleFor(expression).Configure(rule => rule.SetDisplayName(displayName));
    }

    /// <summary>
    /// 校验结果
    /// </summary>
    public ValidationResult ValidationResult => Validator.Validate((T)this);

    private InlineValidator<T> Validator
    {
        get
        {
            if (_validator == null)
            {
                _validator = new InlineValidator<T>();
                Validation();
            }
            return _validator;
        }
    }
}
