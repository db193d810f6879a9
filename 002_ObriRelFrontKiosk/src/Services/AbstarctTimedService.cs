/*
 * Base for hosted services that run TimerCallback on a System.Threading.Timer, first after Due and
 * then every Period, for as long as the host keeps the service running.
 */
using Microsoft.Extensions.Hosting;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObriRel.Front.Kiosk.Services;

public abstract class AbstarctTimedService : BackgroundService
{
	private Timer? _timer;
	protected abstract void TimerCallback();

	public AbstarctTimedService(TimeSpan period, TimeSpan? due = null)
	{
		Period = period;
		Due = due ?? TimeSpan.Zero;
	}
	private TimeSpan Period { get; }

	protected TimeSpan Due { get; set; }

	protected override async Task ExecuteAsync(CancellationToken stoppingToken)
	{
		_timer = new Timer(_ => TimerCallback(), null, Due, Period);

		try
		{
			while (!stoppingToken.IsCancellationRequested)
			{
				await Task.Delay(1000, stoppingToken);
			}
		}
		catch (TaskCanceledException)
		{
		}
		finally
		{
			// Stopping the timer before disposing it keeps further callbacks from being scheduled
			// once cancellation ends the wait loop.
			_timer?.Change(Timeout.Infinite, 0);
			_timer?.Dispose();
		}
	}
}
