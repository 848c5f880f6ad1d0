namespace CalroVik.Models
{
}
