// Named by `using static RestClient;` in the data classes beside it; none of its members is used.
public static class RestClient
{
}
