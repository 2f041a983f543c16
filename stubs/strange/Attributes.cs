// Stand-in for strange IoC (injector): the global [Inject], [PostConstruct] and [Deconstruct] attributes.
using System;

// One class serves both spellings: [Inject] and [InjectAttribute].
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public class InjectAttribute : Attribute
{
    public InjectAttribute()
    {
    }

    public InjectAttribute(object n)
    {
        name = n;
    }

    public object name { get; set; }
}

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public class PostConstruct : Attribute
{
}

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public class Deconstruct : Attribute
{
}
