/*
 * Turns chosen exceptions from controller actions into problem-details responses. OnException
 * picks a status from the exception type, Title and Detail decide how much of the exception
 * message the client sees, and the ProblemDetailsFactory from the request's services builds the
 * body. Exceptions with no mapped status are left unhandled, so they carry on past this filter.
 */
using System;
using System.Collections.Generic;
using TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Commands;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.VideoProducerContext.API.Domain;

/// <summary>
/// Business refusals become problem responses.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class StoreRefusalFilterAttribute : ExceptionFilterAttribute
{
/// <summary>
/// Fallback title for a 400 whose own message is withheld, such as an ArgumentNullException.
/// </summary>
public const string BadRequestTitle = "The request was refused.";

public override void OnException(ExceptionContext context)
{
    // Arms are tested in order, so any ArgumentException subclass, such as ArgumentNullException,
    // lands on 400 before the later arms are tried.
    int? status = context.Exception switch
    {
        ArgumentException => StatusCodes.Status400BadRequest,
        KeyNotFoundException => StatusCodes.Status404NotFound,
        StoryboardChangedException => StatusCodes.Status409Conflict,
        _ => null
    };

    if (status is null)
    {
        // Leaving Result unset and ExceptionHandled false lets other handling deal with the
        // exception.
        return;
    }

    ProblemDetails problem = context.HttpContext.RequestServices
        .GetRequiredService<ProblemDetailsFactory>()
        .CreateProblemDetails(context.HttpContext, status, Title(context.Exception, status.Value),
            detail: Detail(context.Exception));

    context.Result = new ObjectResult(problem) { StatusCode = status };
    // Without this flag the exception would keep going even though a Result was set.
    context.ExceptionHandled = true;
}

// Only an exact ArgumentException carries its own message as the title; subclasses get the generic wording.
private static string? Title(Exception exception, int status) => exception switch
{
    StoryboardChangedException or StoryboardTextTooLongException => exception.Message,
    ArgumentException when IsPlainArgumentException(exception) => exception.Message,
    _ when status == StatusCodes.Status400BadRequest => BadRequestTitle,
    _ => null
};

/// <summary>
/// Non-argument exceptions, an exact ArgumentException and StoryboardTextTooLongException show
/// their message. Other ArgumentException subclasses get no detail. An ArgumentOutOfRangeException,
/// for example, yields the BadRequestTitle and a null detail.
/// </summary>
private static string? Detail(Exception exception) =>
    exception is not ArgumentException
    || IsPlainArgumentException(exception)
    || exception is StoryboardTextTooLongException
        ? exception.Message
        : null;

/// <summary>
/// An exact type match rather than `is`, so subclasses are not treated as plain.
/// </summary>
private static bool IsPlainArgumentException(Exception exception) =>
    exception.GetType() == typeof(ArgumentException);
}
