namespace ZALRATEC.Next.Core;

// Pause souple du transfert : les morceaux en cours s'achèvent, et
// les suivants attendent ici. La reprise repart d'où on s'était
// arrêté, sans avoir perdu une seule demande déjà servie.
internal sealed class TransferPause
{
    private readonly object _gate = new();
    private TaskCompletionSource? _resume;

    public bool Paused
    {
        get { lock (_gate) { return _resume is not null; } }
    }

    public void Pause()
    {
        lock (_gate)
        {
            // The ??= makes repeated Pause calls share one pending source, so a single Resume
            // releases every waiter.
            _resume ??= new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }

    public void Resume()
    {
        TaskCompletionSource? pending;
        // Resume takes the source and clears it under the lock, but completes it only after
        // release. Woken waiters therefore never run while _gate is held.
        lock (_gate)
        {
            pending = _resume;
            _resume = null;
        }

        pending?.TrySetResult();
    }

    public async Task WaitAsync(CancellationToken ct)
    {
        Task? pause;
        // This snapshot is taken under the lock. A Pause arriving after it only affects the next
        // WaitAsync call.
        lock (_gate) { pause = _resume?.Task; }

        // L'annulation gagne sur l'attente : on quitte sans achever.
        if (pause is not null) await pause.WaitAsync(ct);
        // This throws even when not paused, so a cancelled transfer stops at its next chunk
        // instead of starting it.
        ct.ThrowIfCancellationRequested();
    }
}
